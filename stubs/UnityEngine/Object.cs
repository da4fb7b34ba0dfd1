// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour, ScriptableObject): Unity's null rules, Instantiate copying serialized
// fields, activation, messages (Awake, OnEnable, Start, Update, OnDisable, OnDestroy) called by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string _name;

        public virtual string name { get => _name; set => _name = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public override string ToString() => name;

        /// <summary>
        /// An original that is neither a GameObject nor a Component, such as a ScriptableObject,
        /// fails here with a null source, while Unity's Instantiate copies any Object.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            EngineLoop.Deferred(() => CloneTree(source, null, map));
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(parent == null ? source.name + "(Clone)" : source.name);
            copy.tag = source.tag;
            copy.transform.position = source.transform.position;
            copy.transform.rotation = source.transform.rotation;
            copy.SetActiveQuiet(source.activeSelf);
            copy.transform.SetParent(parent);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var component in source.components.Where(c => !(c is Transform)))
            {
                map[component] = copy.AddComponent(component.GetType());
            }
            foreach (var child in source.transform.children.ToList())
            {
                CloneTree(child.gameObject, copy.transform, map);
            }
            if (parent == null)
            {
                foreach (var pair in map.Where(p => p.Key is Component).ToList())
                {
                    CopySerializedFields((Component)pair.Key, (Component)pair.Value, map);
                }
            }
            return copy;
        }

        private static void CopySerializedFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour behaviour) ((Behaviour)to).enabledSelf = behaviour.enabledSelf;
            foreach (var field in SerializedFields(from.GetType()))
            {
                var value = field.GetValue(from);
                field.SetValue(to, value is Object o && map.TryGetValue(o, out var mapped) ? mapped : value);
            }
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (; type != typeof(Object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly) continue;
                    // A public field of any type is copied, even one Unity would not serialize,
                    // such as a dictionary. Reference values that are not engine objects, such as
                    // lists or serializable classes, end up shared with the original, whereas
                    // Unity gives the clone its own deep copy.
                    if (field.IsPublic && !field.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Delegate).IsAssignableFrom(field.FieldType)
                        || field.IsDefined(typeof(SerializeField)))
                    {
                        yield return field;
                    }
                }
            }
        }

        public static void Destroy(Object obj)
        {
            // Anything but a GameObject fails this cast with InvalidCastException, whereas Unity's
            // Destroy also removes a single component or asset.
            EngineLoop.ToDestroy.Add((GameObject)obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var root = (target as GameObject ?? ((Component)target).gameObject).transform.root.gameObject;
            root.scene = SceneManager.DontDestroyOnLoadScene;
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            return EngineLoop.Components.OfType<T>().FirstOrDefault(c => ((Component)(Object)c).gameObject.activeInHierarchy);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal Scene scene;
        private bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            scene = SceneManager.GetActiveScene();
            transform = new Transform();
            Attach(transform);
            EngineLoop.Components.Add(transform);
        }

        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !destroyed && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (destroyed) throw new MissingReferenceException($"The GameObject '{name}' has been destroyed");
            if (value == _activeSelf) return;
            var before = Tree().Where(g => g.activeInHierarchy).ToList();
            _activeSelf = value;
            foreach (var g in Tree())
            {
                if (value && g.activeInHierarchy) foreach (var c in g.components.ToList()) EngineLoop.Wake(c);
                if (!value && before.Contains(g)) foreach (var c in g.components.OfType<Behaviour>().Where(b => b.enabledSelf)) EngineLoop.Send(c, "OnDisable");
            }
            EngineLoop.Coroutines.RemoveAll(c => !c.owner.gameObject.activeInHierarchy);
        }

        internal void SetActiveQuiet(bool value) => _activeSelf = value;

        internal IEnumerable<GameObject> Tree() =>
            new[] { this }.Concat(transform.children.ToList().SelectMany(c => c.gameObject.Tree()));

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            Attach(component);
            EngineLoop.Components.Add(component);
            if (activeInHierarchy) EngineLoop.Wake(component);
            return component;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>
        /// An undefined tag just gives an empty array here, while Unity throws a UnityException for
        /// a tag not defined in the Tag Manager.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineLoop.Components.OfType<Transform>().Select(t => t.gameObject)
                .Where(g => g.tag == tag && g.activeInHierarchy).ToArray();

        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            var received = false;
            foreach (var component in components.OfType<MonoBehaviour>().ToList())
            {
                received |= EngineLoop.Send(component, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError($"SendMessage {methodName} has no receiver!");
            }
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal bool awoken;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledSelf = true;
        internal bool started;

        public bool enabled
        {
            get => enabledSelf;
            set
            {
                if (value == enabledSelf) return;
                enabledSelf = value;
                if (awoken && gameObject.activeInHierarchy) EngineLoop.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => enabledSelf && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            if (coroutine.Step()) EngineLoop.Coroutines.Add(coroutine);
            return coroutine;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            var instance = new T { name = typeof(T).Name };
            // Only OnEnable is sent; Unity's CreateInstance calls Awake first and then OnEnable.
            EngineLoop.Send(instance, "OnEnable");
            return instance;
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        private readonly System.Collections.IEnumerator _routine;
        private double _resumeAt;

        internal Coroutine(MonoBehaviour owner, System.Collections.IEnumerator routine)
        {
            this.owner = owner;
            _routine = routine;
        }

        internal bool Ready => Time.now >= _resumeAt;

        internal bool Step()
        {
            if (!_routine.MoveNext()) return false;
            // Only WaitForSeconds delays the routine here. Null, WaitForEndOfFrame, a nested
            // enumerator or a Coroutine all resume on the next frame, whereas Unity runs a yielded
            // enumerator as a nested coroutine and waits for a yielded Coroutine to finish.
            _resumeAt = _routine.Current is WaitForSeconds wait ? Time.now + wait.seconds : Time.now;
            return true;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
