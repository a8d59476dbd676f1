// Stand-in for Unity's Transform: position through the parent chain. The game's scripts only turn
// things about y, so rotation is the yaw alone and world positions ignore localScale, which is kept
// as data.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale = Vector3.one;

        internal override void ResetClone()
        {
            parentTransform = null;
            children = new List<Transform>();
        }

        /// <summary>
        /// Setting it keeps the world position, as in Unity.
        /// </summary>
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 world = position;
                Attach(value);
                position = world;
                Engine.Refresh(gameObject);
            }
        }

        internal void Attach(Transform _parent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = _parent;
            _parent?.children.Add(this);
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int _index) { return children[_index]; }

        private float Yaw { get { return localEulerAngles.y + (parentTransform == null ? 0f : parentTransform.Yaw); } }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + Turn(parentTransform.Yaw, localPosition); }
            set { localPosition = parentTransform == null ? value : Turn(-parentTransform.Yaw, value - parentTransform.position); }
        }

        /// <summary>
        /// A direction in this transform's space, in world space.
        /// </summary>
        internal Vector3 ToWorld(Vector3 _direction) { return Turn(Yaw, _direction); }

        private static Vector3 Turn(float _yaw, Vector3 _v)
        {
            double rad = _yaw * Math.PI / 180.0;
            float cos = (float)Math.Cos(rad), sin = (float)Math.Sin(rad);
            return new Vector3(_v.x * cos + _v.z * sin, _v.y, _v.z * cos - _v.x * sin);
        }

        public void Translate(Vector3 _translation) { Translate(_translation, Space.Self); }

        public void Translate(float _x, float _y, float _z) { Translate(new Vector3(_x, _y, _z)); }

        public void Translate(Vector3 _translation, Space _space)
        {
            position += _space == Space.World ? _translation : ToWorld(_translation);
        }

        public void Rotate(Vector3 _eulers) { localEulerAngles += _eulers; }
    }
}
