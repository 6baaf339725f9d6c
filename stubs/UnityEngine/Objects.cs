// Stand-in for Unity's object model: GameObjects, components, transforms and the lifecycle
// (Awake, OnEnable, Start, Update, OnDisable, OnDestroy) that Host.RunFrame drives.
// Left out: scenes and prefab assets, serialization, tags, LateUpdate and coroutines, activation
// through reparenting, destroyed objects comparing equal to null, and a deferred Destroy (it acts at once).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Destroying a component rather than a GameObject does nothing here, where Unity removes
        /// that component.
        /// </summary>
        public static void Destroy(Object obj)
        {
            (obj as GameObject)?.Destroy();
        }

        public static GameObject Instantiate(GameObject original)
        {
            return GameObject.Copy(original);
        }
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        bool active = true;
        internal bool destroyed;

        public int layer;
        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Host.roots.Add(this);
        }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy)
            {
                Host.Activate(this, !was);
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            Attach(component);
            if (activeInHierarchy && component is Behaviour behaviour)
            {
                Host.Wake(behaviour);
            }
            return component;
        }

        void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is Behaviour behaviour)
            {
                Host.live.Add(behaviour);
            }
        }

        internal IEnumerable<Component> Components => components.ToArray();

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found) return found;
            }
            return default;
        }

        /// <summary>
        /// Inactive children, and this object when inactive, are searched here too. Unity's
        /// GetComponentInChildren without arguments skips inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            foreach (Transform child in transform)
            {
                if (found != null) break;
                found = child.gameObject.GetComponentInChildren<T>();
            }
            return found;
        }

        internal void Destroy()
        {
            if (destroyed) return;
            Host.Kill(this);
            transform.parent = null;
            Host.roots.Remove(this);
        }

        // A copy with its children and components; fields that point into the copied hierarchy point
        // at the copies. The copy is woken like any new active object.
        internal static GameObject Copy(GameObject original)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = original.CopyTree(map);
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    for (Type type = from.GetType(); type != typeof(Component); type = type.BaseType)
                    {
                        // Every instance field is copied here, private and unserialized ones
                        // included. Unity's Instantiate copies only serialized fields and leaves
                        // the rest at their initial values.
                        foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            object value = field.GetValue(from);
                            field.SetValue(pair.Value, value != null && map.TryGetValue(value, out object mapped) ? mapped : value);
                        }
                    }
                    ((Component)pair.Value).OnCopied();
                }
            }
            copy.name = original.name + "(Clone)";
            // The copy's root is made active here even when the original is inactive, as the label
            // and avatar prefabs built in Scene are. Unity's Instantiate keeps the original's
            // active state.
            copy.active = false;
            copy.SetActive(true);
            return copy;
        }

        GameObject CopyTree(Dictionary<object, object> map)
        {
            var copy = new GameObject(name) { layer = layer, active = active };
            map[this] = copy;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in components)
            {
                if (component is Transform) continue;
                var made = (Component)Activator.CreateInstance(component.GetType());
                copy.Attach(made);
                map[component] = made;
            }
            foreach (Transform child in transform)
            {
                child.gameObject.CopyTree(map).transform.parent = copy.transform;
            }
            return copy;
        }
    }

    public class Component : Object
    {
        internal bool awoken, started, destroyed;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        internal virtual void OnCopied() { }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (awoken && gameObject.activeInHierarchy)
                {
                    Host.Call(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        // Setting the parent keeps the local values.
        public Transform parent
        {
            get => parentTransform;
            set
            {
                // Unity's parent setter keeps the world position instead. Here a child moved under
                // a parent that is offset, turned or scaled moves with it.
                if (parentTransform != null) parentTransform.children.Remove(this);
                else Host.roots.Remove(gameObject);
                parentTransform = value;
                if (value != null) value.children.Add(this);
                else Host.roots.Add(gameObject);
            }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;
        Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
            set => localPosition = parent == null ? value : Vector3.Scale(Quaternion.Inverse(parent.rotation) * (value - parent.position), Vector3.Inverse(parent.lossyScale));
        }

        // Setting it turns the object to look along the vector with world up; zero leaves it as it is.
        public Vector3 forward
        {
            get => rotation * new Vector3(0, 0, 1);
            set
            {
                if (value.magnitude == 0) return;
                Quaternion look = Quaternion.LookRotation(value);
                localRotation = parent == null ? look : Quaternion.Inverse(parent.rotation) * look;
            }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    /// <summary>
    /// The host's side of the stand-in: runs frames and takes the mouse, as Unity's player loop does.
    /// </summary>
    public static class Host
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Behaviour> live = new List<Behaviour>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static Vector3? press;
        internal static Vector3 mouse;
        internal static bool mouseDown;

        public static IReadOnlyList<GameObject> Roots => roots.ToArray();

        /// <summary>Presses the left mouse button at a screen point for the next frame.</summary>
        public static void PressMouse(float x, float y)
        {
            press = new Vector3(x, y, 0);
        }

        /// <summary>One frame: time, pending Starts, then every Update.</summary>
        public static void RunFrame()
        {
            float now = (float)clock.Elapsed.TotalSeconds;
            Time.deltaTime = now - Time.time;
            Time.time = now;
            mouseDown = press != null;
            mouse = press ?? mouse;
            press = null;
            Behaviour[] frame = live.ToArray();
            foreach (Behaviour behaviour in frame)
            {
                if (Runs(behaviour) && !behaviour.started)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }
            foreach (Behaviour behaviour in frame)
            {
                if (Runs(behaviour) && behaviour.started) Call(behaviour, "Update");
            }
        }

        internal static bool Runs(Behaviour behaviour) => !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        internal static void Wake(Behaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
            if (behaviour.enabled) Call(behaviour, "OnEnable");
        }

        internal static void Activate(GameObject go, bool on)
        {
            foreach (Component component in go.Components)
            {
                if (!(component is Behaviour behaviour)) continue;
                if (on) Wake(behaviour);
                else if (behaviour.enabled) Call(behaviour, "OnDisable");
            }
            foreach (Transform child in go.transform)
            {
                if (child.gameObject.activeSelf) Activate(child.gameObject, on);
            }
        }

        internal static void Kill(GameObject go)
        {
            bool wasActive = go.activeInHierarchy;
            foreach (Component component in go.Components)
            {
                if (!(component is Behaviour behaviour)) continue;
                if (behaviour.awoken)
                {
                    if (wasActive && behaviour.enabled) Call(behaviour, "OnDisable");
                    Call(behaviour, "OnDestroy");
                }
                behaviour.destroyed = true;
                live.Remove(behaviour);
            }
            foreach (Transform child in go.transform)
            {
                Kill(child.gameObject);
            }
            go.destroyed = true;
        }

        // The lifecycle methods are found by name, private ones too; an exception is logged and the
        // frame goes on.
        internal static void Call(Behaviour behaviour, string name)
        {
            if (behaviour.destroyed) return;
            (Type, string) key = (behaviour.GetType(), name);
            if (!methods.TryGetValue(key, out MethodInfo method))
            {
                for (Type type = key.Item1; method == null && type != null; type = type.BaseType)
                {
                    method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[key] = method;
            }
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}
