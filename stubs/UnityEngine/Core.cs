// Stand-in for the core of the Unity engine (UnityEngine): objects, components, the life cycle of
// behaviours, coroutines, and the frame step that the host calls once per frame. Plain: only what the
// game's scripts and the host use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of all engine objects. A destroyed object compares equal to null, as in Unity.
    /// </summary>
    public class Object
    {
        private static int nextId;
        internal int id = ++nextId;
        internal bool destroyed;
        private string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public int GetInstanceID() { return id; }

        public static bool operator ==(Object _a, Object _b)
        {
            bool aNull = ReferenceEquals(_a, null) || _a.destroyed;
            bool bNull = ReferenceEquals(_b, null) || _b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(_a, _b);
        }

        public static bool operator !=(Object _a, Object _b) { return !(_a == _b); }

        public override bool Equals(object _other) { return this == _other as Object; }

        public override int GetHashCode() { return id; }

        /// <summary>
        /// Clones the object's whole hierarchy with its components under _parent, keeping local values.
        /// </summary>
        public static GameObject Instantiate(GameObject _original, Transform _parent)
        {
            GameObject copy = Clone(_original, _parent);
            copy.name = _original.name + "(Clone)";
            Engine.Refresh(copy);
            return copy;
        }

        private static GameObject Clone(GameObject _source, Transform _parent)
        {
            GameObject copy = (GameObject)_source.MemberwiseClone();
            copy.id = ++nextId;
            copy.components = new List<Component>();
            foreach (Component component in _source.components)
            {
                Component clone = (Component)component.MemberwiseClone();
                clone.id = ++nextId;
                clone.gameObject = copy;
                clone.ResetClone();
                copy.components.Add(clone);
            }
            copy.transform.Attach(_parent);
            Engine.objects.Add(copy);
            foreach (Transform child in _source.transform.children)
            {
                Clone(child.gameObject, copy.transform);
            }
            return copy;
        }

        /// <summary>
        /// Takes effect at the end of the frame.
        /// </summary>
        public static void Destroy(GameObject _object)
        {
            Engine.pendingDestroy.Add(_object);
        }

        public static void DestroyImmediate(GameObject _object)
        {
            if (_object == null) return;
            _object.SetActive(false);
            _object.transform.Attach(null);
            MarkDestroyed(_object);
        }

        internal static void MarkDestroyed(GameObject _object)
        {
            _object.destroyed = true;
            Engine.objects.Remove(_object);
            foreach (Component component in _object.components) component.destroyed = true;
            foreach (Transform child in _object.transform.children) MarkDestroyed(child.gameObject);
        }

        /// <summary>
        /// No scene is ever unloaded here, so nothing is to be done.
        /// </summary>
        public static void DontDestroyOnLoad(Object _object) { }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        public int layer;
        public bool activeSelf { get; private set; } = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string _name)
        {
            name = _name;
            AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public bool activeInHierarchy
        {
            get { return activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool _active)
        {
            if (activeSelf == _active) return;
            activeSelf = _active;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            (component as MonoBehaviour)?.Sync();
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found) return found;
            }
            return default(T);
        }

        /// <summary>
        /// The first active object of that name.
        /// </summary>
        public static GameObject Find(string _name)
        {
            return Engine.objects.Find(o => o.name == _name && o.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        internal virtual void ResetClone() { }
    }

    /// <summary>
    /// Awake runs when the object is first active in the hierarchy, OnEnable after it and on each
    /// re-activation, OnDisable on deactivation; message methods are found by name, private ones too.
    /// </summary>
    public class MonoBehaviour : Component
    {
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        private bool isEnabled = true;
        private bool awoken;
        private bool onEnableSent;
        internal bool started;
        internal List<Coroutine> coroutines = new List<Coroutine>();

        public bool enabled { get { return isEnabled; } set { isEnabled = value; Sync(); } }

        internal bool Live { get { return isEnabled && gameObject.activeInHierarchy; } }

        internal override void ResetClone()
        {
            awoken = onEnableSent = started = false;
            coroutines = new List<Coroutine>();
        }

        /// <summary>
        /// Sends the life-cycle messages that bring the behaviour in line with its object's state.
        /// </summary>
        internal void Sync()
        {
            bool active = gameObject.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                Send("Awake");
            }
            if (Live && !onEnableSent)
            {
                onEnableSent = true;
                Send("OnEnable");
            }
            else if (!Live && onEnableSent)
            {
                onEnableSent = false;
                Send("OnDisable");
            }
            if (!gameObject.activeInHierarchy)
            {
                coroutines.ForEach(c => c.done = true);
                coroutines.Clear();
            }
        }

        internal void Send(string _message, params object[] _args)
        {
            MethodInfo method = Message(GetType(), _message);
            method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, _args, null);
        }

        private static MethodInfo Message(Type _type, string _name)
        {
            if (!messages.TryGetValue((_type, _name), out MethodInfo method))
            {
                method = _type.GetMethod(_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                messages[(_type, _name)] = method;
            }
            return method;
        }

        /// <summary>
        /// Runs the routine to its first yield; on an inactive object it is not started and null is
        /// returned.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator _routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.Log("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, _routine);
            coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public Coroutine StartCoroutine(string _methodName)
        {
            Coroutine coroutine = StartCoroutine((IEnumerator)Message(GetType(), _methodName).Invoke(this, null));
            if (coroutine != null) coroutine.methodName = _methodName;
            return coroutine;
        }

        public void StopCoroutine(IEnumerator _routine) { Stop(c => c.routine == _routine); }

        public void StopCoroutine(string _methodName) { Stop(c => c.methodName == _methodName); }

        private void Stop(Predicate<Coroutine> _match)
        {
            coroutines.FindAll(_match).ForEach(c => c.done = true);
            coroutines.RemoveAll(_match);
        }
    }

    public sealed class Coroutine
    {
        private readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal string methodName;
        internal bool done;
        private int frame;
        private float resumeAt;
        private Coroutine awaited;

        internal Coroutine(MonoBehaviour _owner, IEnumerator _routine)
        {
            owner = _owner;
            routine = _routine;
        }

        /// <summary>
        /// Yields resume on a later frame: null on the next, WaitForSeconds after that much scaled time,
        /// a Coroutine when it has ended.
        /// </summary>
        internal bool Ready
        {
            get { return frame < Engine.frame && Time.timeSinceLevelLoad >= resumeAt && (awaited == null || awaited.done); }
        }

        internal void Advance()
        {
            frame = Engine.frame;
            if (!routine.MoveNext())
            {
                done = true;
                owner.coroutines.Remove(this);
                return;
            }
            awaited = routine.Current as Coroutine;
            WaitForSeconds wait = routine.Current as WaitForSeconds;
            resumeAt = wait == null ? 0f : Time.timeSinceLevelLoad + wait.seconds;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float _seconds) { seconds = _seconds; }
    }

    /// <summary>
    /// The stand-in's own driver, in Unity's place: the host calls Step once per frame.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// Unscaled length of one frame, in seconds.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<GameObject> pendingDestroy = new List<GameObject>();
        internal static int frame;

        /// <summary>
        /// Forgets every object and resets time and input, as a fresh start of the program would.
        /// </summary>
        public static void Reset()
        {
            Array.ForEach(objects.ToArray(), Object.MarkDestroyed);
            pendingDestroy.Clear();
            Physics.touching.Clear();
            Time.timeScale = 1f;
            Time.timeSinceLevelLoad = 0f;
            Input.mouseHeld = false;
            Input.EndFrame();
        }

        /// <summary>
        /// One frame: Start where due, FixedUpdate, physics, Update, coroutines, then deferred destroys.
        /// </summary>
        public static void Step()
        {
            frame++;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.timeSinceLevelLoad += Time.deltaTime;
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>())
            {
                if (!behaviour.started && behaviour.Live)
                {
                    behaviour.started = true;
                    behaviour.Send("Start");
                }
            }
            Call("FixedUpdate");
            Physics.Simulate(Time.deltaTime);
            Call("Update");
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>())
            {
                foreach (Coroutine coroutine in behaviour.coroutines.ToArray())
                {
                    if (!coroutine.done && coroutine.Ready) coroutine.Advance();
                }
            }
            pendingDestroy.ForEach(Object.DestroyImmediate);
            pendingDestroy.Clear();
            Input.EndFrame();
        }

        private static void Call(string _message)
        {
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>())
            {
                if (behaviour.started && behaviour.Live) behaviour.Send(_message);
            }
        }

        /// <summary>
        /// The components of type T on objects that are active in the hierarchy.
        /// </summary>
        internal static List<T> Live<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (GameObject o in objects.ToArray())
            {
                if (!o.activeInHierarchy) continue;
                foreach (Component component in o.components)
                {
                    if (component is T match) found.Add(match);
                }
            }
            return found;
        }

        /// <summary>
        /// Brings every behaviour under _root in line with its object's active state.
        /// </summary>
        internal static void Refresh(GameObject _root)
        {
            foreach (Component component in _root.components.ToArray())
            {
                (component as MonoBehaviour)?.Sync();
            }
            foreach (Transform child in _root.transform.children.ToArray())
            {
                Refresh(child.gameObject);
            }
        }
    }
}
