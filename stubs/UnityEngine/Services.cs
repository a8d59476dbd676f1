// Stand-in for the rest of UnityEngine that the game's scripts use: input set by the host,
// PlayerPrefs kept in a file, Application, Resources read from Application.dataPath/Resources, the
// console log, and plain data components (renderer, audio that prints instead of sounding, UI
// bits). No rendering, no sound device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { Escape }

    /// <summary>
    /// The host sets mouseHeld, mousePosition and keysDown before each frame.
    /// </summary>
    public static class Input
    {
        public static bool mouseHeld;
        public static Vector3 mousePosition;
        public static List<KeyCode> keysDown = new List<KeyCode>();
        private static bool heldLastFrame;

        public static bool GetMouseButton(int _button) { return mouseHeld; }
        public static bool GetMouseButtonDown(int _button) { return mouseHeld && !heldLastFrame; }
        public static bool GetMouseButtonUp(int _button) { return !mouseHeld && heldLastFrame; }
        public static bool GetKeyDown(KeyCode _key) { return keysDown.Contains(_key); }

        internal static void EndFrame()
        {
            heldLastFrame = mouseHeld;
            keysDown.Clear();
        }
    }

    /// <summary>
    /// Values are kept in the file that filePath names (one "key TAB value" a line), so a second
    /// start reads what the first saved.
    /// </summary>
    public static class PlayerPrefs
    {
        private static string file;
        private static Dictionary<string, string> values;

        public static string filePath
        {
            set { file = value; values = null; }
        }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (file != null && File.Exists(file))
                    {
                        foreach (string[] pair in File.ReadAllLines(file).Select(l => l.Split('\t')))
                        {
                            values[pair[0]] = pair[1];
                        }
                    }
                }
                return values;
            }
        }

        public static int GetInt(string _key, int _default = 0)
        {
            return Values.TryGetValue(_key, out string text) && int.TryParse(text, out int value) ? value : _default;
        }

        public static string GetString(string _key, string _default = "")
        {
            return Values.TryGetValue(_key, out string text) ? text : _default;
        }

        public static void SetInt(string _key, int _value) { SetString(_key, _value.ToString()); }

        public static void SetString(string _key, string _value)
        {
            Values[_key] = _value;
            if (file != null) File.WriteAllLines(file, Values.Select(p => p.Key + "\t" + p.Value));
        }
    }

    public static class Application
    {
        public static int targetFrameRate;

        /// <summary>
        /// The folder that holds Resources/.
        /// </summary>
        public static string dataPath = ".";
    }

    public static class Resources
    {
        /// <summary>
        /// Reads dataPath/Resources/_path.* into a TextAsset; null when there is no such file.
        /// </summary>
        public static Object Load(string _path)
        {
            string full = Path.Combine(Application.dataPath, "Resources", _path);
            string folder = Path.GetDirectoryName(full);
            string found = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(full) + ".*").FirstOrDefault() : null;
            return found == null ? null : new TextAsset { name = Path.GetFileName(full), bytes = File.ReadAllBytes(found) };
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object _message) { Console.WriteLine(_message); }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string _header) { }
    }

    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float _height) { }
    }

    public class HideInInspector : Attribute { }

    public class SerializeField : Attribute { }

    public class Material : Object { }

    public class Sprite : Object { }

    public class Renderer : Component
    {
        public Material material;
        public Material sharedMaterial { get { return material; } set { material = value; } }
    }

    public class AudioClip : Object
    {
        public float length;
    }

    /// <summary>
    /// Play and Stop print what would sound, and at which volume.
    /// </summary>
    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Debug.Log(string.Format("[sound] {0} plays at volume {1}", clip.name, volume));
        }

        public void Stop()
        {
            isPlaying = false;
            Debug.Log(string.Format("[sound] {0} stops", clip.name));
        }
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public class RectTransform : Component
    {
        public Vector2 anchoredPosition;
    }

    public class TextMesh : Component
    {
        public string text;
    }
}
