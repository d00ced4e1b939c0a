// Stand-in for the Unity engine (UnityEngine core module), written for this project: the game
// cannot be had here. Plain: objects, components and the hierarchy work for real, nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        /// <summary>Every live object, for the Find calls.</summary>
        internal static readonly List<Object> Live = new List<Object>();
        internal bool Destroyed;
        private string _name = "";

        protected Object() { Live.Add(this); }

        public virtual string name { get { return _name; } set { _name = value; } }
        public HideFlags hideFlags { get; set; }

        private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.Destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        /// <summary>
        /// Destruction happens at once, children first, and the object compares as null straight
        /// away. Unity delays destruction until the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.Children.ToArray()) Destroy(child.gameObject);
                foreach (Component c in go.Components.ToArray()) { c.Destroyed = true; Live.Remove(c); }
                go.transform.SetParent(null);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Destroy(c.gameObject); return; }
                c.gameObject.Components.Remove(c);
            }
            obj.Destroyed = true;
            Live.Remove(obj);
        }

        /// <summary>
        /// Empty here. Unity marks the target so it survives scene loads, but this stub has no
        /// scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

        /// <summary>Components of active objects only, as the engine does.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Live.OfType<T>().Where(o => !(o is Component c) || c.gameObject.activeInHierarchy).ToArray();
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.Live.OfType<T>().ToArray(); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            foreach (Type t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _active; } }
        public bool activeInHierarchy
        {
            get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Only Awake is sent here, once per component. Unity also sends OnEnable and OnDisable
        /// when activity changes, and this stub never calls them.
        /// </summary>
        public void SetActive(bool value)
        {
            _active = value;
            if (activeInHierarchy) AwakeAll(this);
        }

        private static void AwakeAll(GameObject go)
        {
            foreach (Component c in go.Components.ToArray()) c.RunAwake();
            foreach (Transform child in go.transform.Children.ToArray())
                if (child.gameObject.activeSelf) AwakeAll(child.gameObject);
        }

        private Component Attach(Component c)
        {
            c.gameObject = this;
            Components.Add(c);
            if (c is Transform t) transform = t;
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// <summary>Attaches a new component; its Awake runs at once when the object is active.</summary>
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(transform is RectTransform))
            {
                var rect = new RectTransform();
                rect.CopyFrom(transform);
                Components.Remove(transform);
                Live.Remove(transform);
                transform.Destroyed = true;
                return Attach(rect);
            }
            Component c = Attach((Component)Activator.CreateInstance(type, true));
            if (activeInHierarchy) c.RunAwake();
            return c;
        }

        public T GetComponent<T>() { foreach (Component c in Components) if (c is T t) return t; return default(T); }
        public Component GetComponent(Type type) { return Components.FirstOrDefault(type.IsInstanceOfType); }
        public T[] GetComponents<T>() { return Components.OfType<T>().ToArray(); }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            var all = new List<T>(GetComponents<T>());
            foreach (Transform child in transform.Children) all.AddRange(child.gameObject.GetComponentsInChildren<T>());
            return all.ToArray();
        }
    }

    public class Component : Object
    {
        private bool _awoken;
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { T[] all = gameObject.GetComponentsInChildren<T>(); return all.Length > 0 ? all[0] : default(T); }

        internal void RunAwake()
        {
            if (_awoken || Destroyed) return;
            _awoken = true;
            if (this is MonoBehaviour) Message.Send(this, "Awake");
        }
    }

    /// <summary>Calls an engine message (Awake, Update…) declared at any level of the class.</summary>
    internal static class Message
    {
        public static void Send(object target, string method)
        {
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                    BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(target, null); }
                catch (TargetInvocationException e) { Console.WriteLine("[Error  :   Unity] " + e.InnerException); }
                return;
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform _parent;

        public Transform parent { get { return _parent; } set { SetParent(value); } }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 world = position;
            if (_parent != null) _parent.Children.Remove(this);
            _parent = p;
            if (p != null) p.Children.Add(this);
            if (worldPositionStays) position = world;
        }

        public Vector3 localPosition { get; set; }
        /// <summary>
        /// Only the parents' local positions are added. Parent rotation, which Unity applies, plays
        /// no part, and there is no scale.
        /// </summary>
        public Vector3 position
        {
            get { return _parent != null ? _parent.position + localPosition : localPosition; }
            set { localPosition = _parent != null ? value - _parent.position : value; }
        }
        /// <summary>
        /// The rotation is stored as given and is not combined with the parent's rotation, unlike
        /// Unity's world rotation.
        /// </summary>
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public int childCount { get { return Children.Count; } }
        public Transform GetChild(int index) { return Children[index]; }
        public void SetAsLastSibling()
        {
            if (_parent == null) return;
            _parent.Children.Remove(this);
            _parent.Children.Add(this);
        }
        public IEnumerator GetEnumerator() { return Children.ToArray().GetEnumerator(); }

        internal void CopyFrom(Transform other)
        {
            Transform p = other._parent;
            if (p != null) { p.Children[p.Children.IndexOf(other)] = this; _parent = p; }
            Children.AddRange(other.Children);
            foreach (Transform c in Children) c._parent = this;
            localPosition = other.localPosition;
            rotation = other.rotation;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }

        /// <summary>Plain: the corners of a box of sizeDelta around the position, by the pivot.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Vector3 p = position;
            float x0 = p.x - sizeDelta.x * pivot.x, y0 = p.y - sizeDelta.y * pivot.y;
            corners[0] = new Vector3(x0, y0, p.z);
            corners[1] = new Vector3(x0, y0 + sizeDelta.y, p.z);
            corners[2] = new Vector3(x0 + sizeDelta.x, y0 + sizeDelta.y, p.z);
            corners[3] = new Vector3(x0 + sizeDelta.x, y0, p.z);
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera is ignored and the result is always the point's x and y. Unity projects the
        /// point through the camera when one is passed.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return new Vector2(worldPoint.x, worldPoint.y); }

        /// <summary>
        /// Always returns true, with the point taken relative to the rectangle's position and no
        /// camera or rotation involved. Unity returns false when the screen ray misses the
        /// rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 p = rect.position;
            localPoint = new Vector2(screenPoint.x - p.x, screenPoint.y - p.y);
            return true;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
    }

    public sealed class Coroutine { }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the iterator through at once; what it yields is already done in the stand-in.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Console.WriteLine("[Error  :   Unity] " + e); break; }
                if (!more) stack.Pop();
                else if (top.Current is IEnumerator nested) stack.Push(nested);
            }
            return new Coroutine();
        }
    }

    public class Camera : Behaviour { }
    public class Animator : Behaviour { }
    public class AnimationClip : Object { }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 here, whereas Unity reports the current window or display size.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Spanish = 34, Turkish = 37 }

    public static class Application
    {
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
    }

    public enum KeyCode { None = 0, F1 = 282 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) { return Down.Contains(key); }
    }

    /// <summary>
    /// Stand-in-only helpers (the project's code never calls them): time, key presses and a frame
    /// of the engine's loop, for the start and the tests.
    /// </summary>
    public static class StandIn
    {
        public static event Action<float> TimeAdvanced;

        public static void AdvanceTime(float seconds)
        {
            Time.time += seconds;
            Time.unscaledTime += seconds;
            Time.deltaTime = seconds;
            if (TimeAdvanced != null) TimeAdvanced(seconds);
        }

        /// <summary>The key counts as pressed during the next frame.</summary>
        public static void PressKey(KeyCode key) { Input.Down.Add(key); }

        /// <summary>Update, LateUpdate then OnGUI of every live, enabled behaviour.</summary>
        public static void RunFrame()
        {
            // Start is never sent here, whereas Unity calls it before a behaviour's first Update.
            GUI.Drawn.Clear();
            foreach (string message in new[] { "Update", "LateUpdate", "OnGUI" })
                foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
                    if (!b.Destroyed && b.isActiveAndEnabled) Message.Send(b, message);
            Input.Down.Clear();
        }

        /// <summary>Destroys every live object and sets time back to zero.</summary>
        public static void Clear()
        {
            foreach (Object o in Object.Live.ToArray()) if (o is GameObject go) Object.Destroy(go);
            Time.time = Time.unscaledTime = Time.deltaTime = 0f;
            Input.Down.Clear();
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
    }
}
