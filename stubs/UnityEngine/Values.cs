// Stand-in for Unity's plain value types and helpers: Vector2, Vector3, Color, Mathf, Random, Time.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        /// <summary>
        /// Only the two fields exist here, with no constructor, constants or operators, unlike
        /// Unity's Vector2, which has all three.
        /// </summary>
        public float x, y;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float _x, float _y, float _z) { x = _x; y = _y; z = _z; }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
        public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }

        public static Vector3 operator +(Vector3 _a, Vector3 _b) { return new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z); }
        public static Vector3 operator -(Vector3 _a, Vector3 _b) { return new Vector3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z); }
        public static Vector3 operator *(Vector3 _v, float _f) { return new Vector3(_v.x * _f, _v.y * _f, _v.z * _f); }
        public static Vector3 operator *(float _f, Vector3 _v) { return _v * _f; }

        /// <summary>
        /// t is clamped to 0..1.
        /// </summary>
        public static Vector3 Lerp(Vector3 _a, Vector3 _b, float _t) { return _a + (_b - _a) * Mathf.Clamp01(_t); }

        public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z); }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float _r, float _g, float _b, float _a) { r = _r; g = _g; b = _b; a = _a; }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
        public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
        public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
        public static Color yellow { get { return new Color(1f, 0.92f, 0.016f, 1f); } }
    }

    public static class Mathf
    {
        public static float Abs(float _f) { return Math.Abs(_f); }
        public static float Clamp(float _value, float _min, float _max) { return Math.Min(Math.Max(_value, _min), _max); }
        public static int Clamp(int _value, int _min, int _max) { return Math.Min(Math.Max(_value, _min), _max); }
        public static int Min(int _a, int _b) { return Math.Min(_a, _b); }
        public static float Clamp01(float _value) { return Clamp(_value, 0f, 1f); }
        public static float Lerp(float _a, float _b, float _t) { return _a + (_b - _a) * Clamp01(_t); }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// NextDouble never returns 1, so the result lies in [0, 1), unlike Unity's Random.value,
        /// whose range includes 1.
        /// </summary>
        public static float value { get { return (float)random.NextDouble(); } }

        /// <summary>
        /// An int from _min up to but not including _max; _min when the range is empty.
        /// </summary>
        public static int Range(int _min, int _max) { return _max <= _min ? _min : random.Next(_min, _max); }
    }

    public static class Time
    {
        /// <summary>
        /// The frame's length: Engine.FrameTime times timeScale.
        /// </summary>
        public static float deltaTime { get; internal set; }
        public static float timeScale = 1f;
        public static float timeSinceLevelLoad { get; internal set; }
    }
}
