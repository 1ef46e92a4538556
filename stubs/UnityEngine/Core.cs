// Stand-in for the Unity engine, which can't be had here: objects, components, the transform
// hierarchy and the script lifecycle, with only what src/, the example and the tests call.
// Application.RunFrame is its one addition: the host runs each frame through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string m_name;
        internal bool m_destroyed;

        public virtual string name { get { return m_name; } set { m_name = value; } }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) Engine.PendingDestroy.Add(obj);
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in Engine.Objects)
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T) found.Add(go as T);
                foreach (Component c in go.m_components)
                    if (c is T) found.Add(c as T);
            }
            return found.ToArray();
        }

        private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// Gives the bare name, whereas Unity's Object.ToString adds the type in parentheses.
        /// </summary>
        public override string ToString() { return name; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_activeSelf = true;
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { m_go = this };
            m_components.Add(transform);
            Engine.Objects.Add(this);
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get { return m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>Activating an inactive hierarchy wakes every script in it that hasn't woken.</summary>
        public void SetActive(bool value)
        {
            // Only Awake runs on activation here. Unity also calls OnEnable, and OnDisable when an
            // object is deactivated; this stub never calls either.
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (!was && activeInHierarchy)
            {
                var objects = new List<GameObject>();
                Collect(objects, true, false);
                foreach (GameObject go in objects)
                    if (go.activeInHierarchy)
                        foreach (Component c in go.m_components.ToArray()) Engine.Wake(c as MonoBehaviour);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T));
            c.m_go = this;
            m_components.Add(c);
            var mb = c as MonoBehaviour;
            if (mb != null)
            {
                Engine.Behaviours.Add(mb);
                if (activeInHierarchy) Engine.Wake(mb);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
                if (c is T) return (T)(object)c;
            return default(T);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive, true);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive, false);
            return found.ToArray();
        }

        // Depth first from this object: the object itself when it is a T, else its components.
        internal void Collect<T>(List<T> found, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy) return;
            if (this is T) found.Add((T)(object)this);
            else
                foreach (Component c in m_components)
                    if (c is T) found.Add((T)(object)c);
            foreach (Transform child in transform.m_children)
            {
                if (firstOnly && found.Count > 0) return;
                child.gameObject.Collect(found, includeInactive, firstOnly);
            }
        }
    }

    public class Component : Object
    {
        internal GameObject m_go;

        public GameObject gameObject { get { return m_go; } }
        public Transform transform { get { return m_go.transform; } }
        public override string name { get { return m_go.name; } set { m_go.name = value; } }

        public T GetComponent<T>() { return m_go.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_go.GetComponentsInChildren<T>(includeInactive); }
    }

    /// <summary>Position and rotation, local to the parent and in the world; no scale.</summary>
    public class Transform : Component
    {
        private Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        private Vector3 m_localPosition;
        private Quaternion m_localRotation = Quaternion.identity;

        public Transform parent { get { return m_parent; } }

        public Transform root
        {
            get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; }
        }

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
        public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.position + m_parent.rotation * m_localPosition; }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = newParent;
            if (newParent != null) newParent.m_children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
        }

        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
        public Vector3 InverseTransformPoint(Vector3 point) { return Quaternion.Inverse(rotation) * (point - position); }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awake, m_started;

        /// <summary>Runs the routine to its first yield now; the frames resume it.</summary>
        public void StartCoroutine(IEnumerator routine) { Engine.StartRoutine(this, routine); }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public static class Time
    {
        internal static double s_time, s_fixedTime;
        internal static float s_deltaTime;
        internal static bool s_inFixedStep;

        public static float fixedDeltaTime = 0.02f;
        public static float time { get { return (float)(s_inFixedStep ? s_fixedTime : s_time); } }
        public static float deltaTime { get { return s_inFixedStep ? fixedDeltaTime : s_deltaTime; } }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        /// <summary>
        /// Only the exception's type name and message are written, and the log event gets an empty
        /// stack trace. Unity passes the stack trace along.
        /// </summary>
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message); }

        private static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.Raise(text, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// True only while RunFrame runs, so code that reads it between frames sees false. In Unity
        /// it stays true for the whole of play mode.
        /// </summary>
        public static bool isPlaying { get; private set; }

        internal static void Raise(string text, LogType type)
        {
            var handler = logMessageReceived;
            if (handler != null) handler(text, "", type);
        }

        /// <summary>
        /// Not in the engine: the host's one call. Runs a frame of the given length: Start for new
        /// scripts, the fixed steps that fit, Update, coroutines, LateUpdate, then the destroys.
        /// </summary>
        public static void RunFrame(float seconds)
        {
            isPlaying = true;
            Time.s_time += seconds;
            Time.s_deltaTime = seconds;
            Engine.Each("Start");
            while (Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time + 1e-6)
            {
                Time.s_fixedTime += Time.fixedDeltaTime;
                Time.s_inFixedStep = true;
                Engine.Each("FixedUpdate");
                Time.s_inFixedStep = false;
            }
            Engine.Each("Update");
            Engine.ResumeRoutines();
            Engine.Each("LateUpdate");
            Engine.DestroyPending();
            Engine.Frame++;
            isPlaying = false;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    internal static class Engine
    {
        private class Routine
        {
            public MonoBehaviour Owner;
            public IEnumerator Body;
            public double ResumeAt;
            public int StartFrame;
        }

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> PendingDestroy = new List<Object>();
        internal static int Frame;
        private static readonly List<Routine> s_routines = new List<Routine>();
        private static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

        internal static void Wake(MonoBehaviour mb)
        {
            if (mb == null || mb.m_awake) return;
            mb.m_awake = true;
            Call(mb, "Awake");
        }

        private static bool Runs(MonoBehaviour mb)
        {
            return !mb.m_destroyed && mb.enabled && mb.gameObject.activeInHierarchy;
        }

        /// <summary>Calls Start on scripts not started yet, or the named callback on started ones.</summary>
        internal static void Each(string callback)
        {
            bool start = callback == "Start";
            foreach (MonoBehaviour mb in Behaviours.ToArray())
            {
                if (!Runs(mb) || mb.m_started == start) continue;
                mb.m_started = true;
                Call(mb, callback);
            }
        }

        // The engine finds callbacks by name, private ones and those of base classes included.
        private static void Call(MonoBehaviour mb, string callback)
        {
            // Wake and Each are the only callers, so the callbacks that ever run are Awake, Start,
            // FixedUpdate, Update and LateUpdate. OnEnable, OnDisable, OnDestroy and Unity's other
            // messages are never sent.
            Type type = mb.GetType();
            string key = type.FullName + "." + callback;
            MethodInfo method;
            if (!s_methods.TryGetValue(key, out method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(callback, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_methods[key] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void StartRoutine(MonoBehaviour owner, IEnumerator body)
        {
            var routine = new Routine { Owner = owner, Body = body };
            if (Step(routine)) s_routines.Add(routine);
        }

        private static bool Step(Routine routine)
        {
            try
            {
                if (!routine.Body.MoveNext()) return false;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
            // Only WaitForSeconds delays a routine here. Any other yielded value, including a
            // nested IEnumerator, resumes it on the next frame, whereas Unity waits for a nested
            // routine to finish.
            var wait = routine.Body.Current as WaitForSeconds;
            routine.ResumeAt = Time.s_time + (wait == null ? 0 : wait.m_seconds);
            routine.StartFrame = Frame;
            return true;
        }

        internal static void ResumeRoutines()
        {
            foreach (Routine routine in s_routines.ToArray())
            {
                if (routine.Owner.m_destroyed || !routine.Owner.gameObject.activeInHierarchy)
                    s_routines.Remove(routine);
                else if (routine.StartFrame < Frame && Time.s_time + 1e-6 >= routine.ResumeAt)
                {
                    if (!Step(routine)) s_routines.Remove(routine);
                }
            }
        }

        internal static void DestroyPending()
        {
            foreach (Object obj in PendingDestroy.ToArray())
            {
                if (obj.m_destroyed) continue;
                var go = obj as GameObject;
                if (!ReferenceEquals(go, null))
                {
                    foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
                    {
                        Objects.Remove(t.gameObject);
                        t.gameObject.m_destroyed = true;
                        foreach (Component c in t.gameObject.m_components) Remove(c);
                    }
                    go.transform.SetParent(null, false);
                }
                else
                {
                    var c = (Component)obj;
                    c.gameObject.m_components.Remove(c);
                    Remove(c);
                }
            }
            PendingDestroy.Clear();
        }

        private static void Remove(Component c)
        {
            c.m_destroyed = true;
            var mb = c as MonoBehaviour;
            if (mb != null) Behaviours.Remove(mb);
        }
    }
}
