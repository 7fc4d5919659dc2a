// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour, ScriptableObject, Transform), written for this project's headless
// build. Lifecycle messages, activation and destruction are driven by Engine (Engine.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        private string _name = string.Empty;
        internal bool _destroyed;

        public virtual string name
        {
            get => _name;
            set => _name = value ?? string.Empty;
        }

        public override string ToString() => $"{name} ({GetType().Name})";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;

        public override int GetHashCode() => _id;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed;
            bool bNull = b is null || b._destroyed;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o is null) && !o._destroyed;

        public static void Destroy(Object obj, float t = 0f) => Engine.ScheduleDestroy(obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            // For a child object this moves its whole root hierarchy, while Unity warns that
            // DontDestroyOnLoad works only on root GameObjects or their components.
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
                go.transform.root.gameObject._scene = Engine.DontDestroyScene;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, true);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Engine.Clone(original, parent, worldPositionStays);

        public static T FindObjectOfType<T>() where T : Object => Engine.FindAll<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindAll<T>().ToArray();

        public static T FindFirstObjectByType<T>() where T : Object => Engine.FindAll<T>().FirstOrDefault();

        /// <summary>
        /// sortMode is ignored, and the enum has only None, while Unity also offers ordering by
        /// instance ID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Engine.FindAll<T>().ToArray();
    }

    public enum FindObjectsSortMode { None }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal SceneData _scene;
        internal bool _isAsset;
        internal bool _wasActive;
        internal bool _dying;
        private bool _activeSelf = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Contains(typeof(RectTransform));
            var t = rect ? new RectTransform() : new Transform();
            t._gameObject = this;
            _components.Add(t);
            transform = t;
            Engine.Register(this);
            foreach (Type type in components.Where(c => c != typeof(RectTransform) && c != typeof(Transform)))
                AddComponent(type);
        }

        public Transform transform { get; internal set; }
        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (_destroyed) return false;
                for (Transform t = transform; t != null; t = t.parent)
                    if (!t.gameObject._activeSelf || t.gameObject._dying) return false;
                return true;
            }
        }

        public SceneManagement.Scene scene => new SceneManagement.Scene(transform.root.gameObject._scene);

        internal bool IsAsset => transform.root.gameObject._isAsset;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Engine.RefreshActivation(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// No DisallowMultipleComponent check is made, so a second copy of such a component is
        /// added, where Unity refuses it and logs an error.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type) == null)
                    AddComponent(req.m_Type);

            if (type == typeof(RectTransform) && !(transform is RectTransform))
            {
                var rect = new RectTransform();
                rect.TakeOver(transform);
                _components[0] = rect;
                transform = rect;
                return rect;
            }

            var component = (Component)Activator.CreateInstance(type, true);
            component._gameObject = this;
            Engine.FillSerializedDefaults(component);
            _components.Add(component);
            Engine.OnComponentAdded(component);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => _components.FirstOrDefault(c => !c._destroyed && type.IsInstanceOfType(c));

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            foreach (GameObject go in transform.Walk().Select(t => t.gameObject))
                if (includeInactive || go.activeInHierarchy)
                    result.AddRange(go._components.Where(c => !c._destroyed).OfType<T>());
            return result.ToArray();
        }

    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;

        /// <summary>
        /// Only the getter reads the GameObject's name; setting name on a component stores it on
        /// the component alone, while in Unity it renames the GameObject.
        /// </summary>
        public override string name => _gameObject.name;

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        internal bool _awoken;
        internal bool _enabledCalled;
        internal bool _started;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                Engine.OnEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => !_destroyed && _enabled && _gameObject.activeInHierarchy && _awoken;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(routine);

    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = typeof(T).Name;
            Engine.FillSerializedDefaults(asset);
            return asset;
        }
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();
        private Transform _parent;
        private Vector3 _localPosition;

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }

        public Vector3 position
        {
            // World position is the sum of ancestors' local positions; parent rotation and scale,
            // which Unity applies, play no part.
            get => _parent == null ? _localPosition : _parent.position + _localPosition;
            set => _localPosition = _parent == null ? value : value - _parent.position;
        }

        /// <summary>
        /// A plain stored value, not combined with parent rotations as Unity's world eulerAngles
        /// is.
        /// </summary>
        public Vector3 eulerAngles { get; set; }

        public Transform parent => _parent;

        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == _parent) return;
            Vector3 world = position;
            SceneData scene = root.gameObject._scene;
            bool asset = root.gameObject._isAsset;
            _parent?._children.Remove(this);
            _parent = parent;
            _parent?._children.Add(this);
            if (_parent == null)
            {
                gameObject._scene = scene;
                gameObject._isAsset = asset;
            }
            if (worldPositionStays)
                position = world;
            Engine.RefreshActivation(gameObject);
        }

        public void SetAsLastSibling()
        {
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Add(this);
        }

        internal void Detach()
        {
            _parent?._children.Remove(this);
            _parent = null;
        }

        internal IEnumerable<Transform> Walk()
        {
            yield return this;
            foreach (Transform child in _children.ToList())
                foreach (Transform t in child.Walk())
                    yield return t;
        }

        internal void TakeOver(Transform old)
        {
            _gameObject = old._gameObject;
            _localPosition = old._localPosition;
            eulerAngles = old.eulerAngles;
            _parent = old._parent;
            if (_parent != null)
                _parent._children[_parent._children.IndexOf(old)] = this;
            foreach (Transform child in old._children)
            {
                child._parent = this;
                _children.Add(child);
            }
        }
    }

    /// <summary>
    /// Has no anchors, pivot or size, unlike Unity's RectTransform; it only marks the transform's
    /// type.
    /// </summary>
    public class RectTransform : Transform { }

    public sealed class Coroutine
    {
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal MonoBehaviour _owner;
        internal object _waitingFor;
        internal double _resumeAt;
        internal int _lastFrame;
        internal bool _done;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
    }
}
