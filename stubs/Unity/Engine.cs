// Stand-in for the Unity engine's player loop, written for this project's headless build: a
// single-threaded host in simulated time. Engine is the host API the example and the tests use to
// compose scenes, run frames and give input; SceneManager and AsyncOperation stand in for Unity's
// scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        public static TextWriter Output { get; set; } = Console.Out;
        public static bool QuitRequested { get; internal set; }
        public static int FrameCount { get; private set; }

        internal static double _time;
        internal static SceneData ActiveScene = new SceneData("");
        internal static SceneData DontDestroyScene = new SceneData("DontDestroyOnLoad");
        internal static readonly List<AsyncOperation> _loads = new List<AsyncOperation>();
        internal static HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();
        internal static HashSet<int> _mouseDown = new HashSet<int>();

        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<Behaviour> _behaviours = new List<Behaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, double at)> _destroys = new List<(Object, double)>();
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        private static HashSet<KeyCode> _pendingKeys = new HashSet<KeyCode>();
        private static HashSet<int> _pendingMouse = new HashSet<int>();
        private static SceneData _composing;
        private static int _suspend;

        // ---------- host API ----------

        /// <summary>Destroys every object (their OnDisable/OnDestroy run) and clears time, scenes and input.</summary>
        public static void Reset()
        {
            foreach (GameObject go in _objects.Where(o => o.transform.parent == null).ToList())
                DestroyNow(go);
            _objects.Clear();
            _behaviours.Clear();
            _coroutines.Clear();
            _destroys.Clear();
            _scenes.Clear();
            _loads.Clear();
            _pendingKeys.Clear();
            _pendingMouse.Clear();
            _keysDown.Clear();
            _mouseDown.Clear();
            _composing = null;
            _suspend = 0;
            _time = 0;
            FrameCount = 0;
            QuitRequested = false;
            ActiveScene = new SceneData("");
            DontDestroyScene = new SceneData("DontDestroyOnLoad");
            SceneManager.activeSceneChanged = null;
            Random.InitState(0);
        }

        public static void RegisterScene(string name, Action build) => _scenes[name] = build;

        /// <summary>Activates a registered scene at once, as the first scene of a player is loaded.</summary>
        public static void LoadScene(string name) => Activate(name);

        /// <summary>Registers a scene and activates it at once.</summary>
        public static void Compose(string name, Action build)
        {
            RegisterScene(name, build);
            Activate(name);
        }

        /// <summary>A prefab or asset object: outside every scene, never woken, only cloned.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go._isAsset = true;
            go._scene = null;
            go._wasActive = false;
            foreach (Type type in components)
                go.AddComponent(type);
            return go;
        }

        public static void Step()
        {
            FrameCount++;
            _time += FrameTime;
            _keysDown = _pendingKeys;
            _pendingKeys = new HashSet<KeyCode>();
            _mouseDown = _pendingMouse;
            _pendingMouse = new HashSet<int>();

            foreach (Behaviour b in _behaviours.ToArray())
            {
                if (!b._started && b._enabledCalled && b.isActiveAndEnabled)
                {
                    b._started = true;
                    if (Send(b, "Start") is IEnumerator routine && b is MonoBehaviour mb)
                        StartCoroutine(mb, routine);
                }
            }

            // FixedUpdate runs exactly once per Step here, unlike Unity, which runs it once for
            // each fixed timestep that has passed, so zero, one or several times in a frame.
            RunMessage("FixedUpdate");
            foreach (GameObject go in _objects.ToArray())
            {
                Rigidbody2D body = go.GetComponent<Rigidbody2D>();
                // Bodies only move by their velocity each frame, with no gravity, drag or
                // collisions, unlike Unity's 2D physics, where a dynamic body falls under gravity
                // by default.
                if (body != null && go.activeInHierarchy)
                    go.transform.position += (Vector3)(body.velocity * FrameTime);
            }
            // No LateUpdate is sent after Update, unlike Unity, which calls it on active, enabled
            // behaviours each frame.
            RunMessage("Update");

            foreach (Coroutine c in _coroutines.ToArray())
            {
                if (!c._done && c._lastFrame != FrameCount && IsReady(c))
                {
                    c._lastFrame = FrameCount;
                    Advance(c);
                }
            }
            _coroutines.RemoveAll(c => c._done);

            foreach (var entry in _destroys.Where(d => d.at <= _time + 1e-6).ToList())
            {
                _destroys.Remove(entry);
                DestroyNow(entry.obj);
            }

            if (_loads.Count > 0)
            {
                // Only the first queued load is handled per Step, and it finishes within that Step
                // if activation is allowed, unlike Unity, where progress rises over the frames of
                // the load.
                AsyncOperation op = _loads[0];
                op.progress = 0.9f;
                if (op.allowSceneActivation)
                {
                    _loads.RemoveAt(0);
                    Activate(op._sceneName);
                    op.progress = 1f;
                    op.isDone = true;
                }
            }

            _keysDown.Clear();
            _mouseDown.Clear();
        }

        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames && !QuitRequested; i++)
                Step();
        }

        public static void RunSeconds(float seconds) => RunFrames(Mathf.CeilToInt(seconds / FrameTime - 1e-4f));

        /// <summary>Sets a field (serialized or not, of any access, in base classes too) by name, as a scene file would.</summary>
        public static void Set(object target, string fieldName, object value)
        {
            FindField(target.GetType(), fieldName).SetValue(target, value);
        }

        /// <summary>Appends an element to a serialized array or list field whose element type the host cannot name
        /// (a private struct, say), its fields given as name, value pairs.</summary>
        public static void Add(object target, string fieldName, params object[] nameValuePairs)
        {
            FieldInfo field = FindField(target.GetType(), fieldName);
            Type elementType = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType.GetGenericArguments()[0];
            object element = RuntimeHelpers.GetUninitializedObject(elementType);
            for (int i = 0; i < nameValuePairs.Length; i += 2)
                FindField(elementType, (string)nameValuePairs[i]).SetValue(element, nameValuePairs[i + 1]);

            var items = ((IEnumerable)field.GetValue(target) ?? Array.Empty<object>()).Cast<object>().Append(element).ToList();
            if (field.FieldType.IsArray)
            {
                Array array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                field.SetValue(target, array);
            }
            else
            {
                var list = (IList)Activator.CreateInstance(field.FieldType);
                items.ForEach(x => list.Add(x));
                field.SetValue(target, list);
            }
        }

        /// <summary>A live object of the loaded scenes by name, active ones first; "NAME#N" is the N-th active
        /// one of several of that name (e.g. instantiated clones), as the pointer picks one of them on screen.</summary>
        public static GameObject Find(string name)
        {
            int hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int n) && n > 0 && !Live().Any(go => go.name == name))
                return Live().Where(go => go.name == name.Substring(0, hash) && go.activeInHierarchy).Skip(n - 1).FirstOrDefault();
            return Live().Where(go => go.name == name).OrderBy(go => go.activeInHierarchy ? 0 : 1).FirstOrDefault();
        }

        public static void PressKey(KeyCode key) => _pendingKeys.Add(key);

        public static void PressMouse(int button) => _pendingMouse.Add(button);

        public static bool Click(string name) => Point<IPointerClickHandler>(name, h => h.OnPointerClick(new PointerEventData()));

        public static bool Hover(string name) => Point<IPointerEnterHandler>(name, h => h.OnPointerEnter(new PointerEventData()));

        public static bool Leave(string name) => Point<IPointerExitHandler>(name, h => h.OnPointerExit(new PointerEventData()));

        /// <summary>Sends the Move action of the Input System to every active PlayerInput.</summary>
        public static void Move(Vector2 value) => SendInput("OnMove", value);

        /// <summary>Sends the Look action (a pointer position in screen pixels) to every active PlayerInput.</summary>
        public static void Look(Vector2 value) => SendInput("OnLook", value);

        /// <summary>One line of what an object shows: its state and that of its visible parts.</summary>
        public static string Describe(GameObject go)
        {
            var parts = new List<string> { $"active={go.activeInHierarchy}", $"position={go.transform.position}" };
            if (go.transform.eulerAngles != Vector3.zero) parts.Add($"rotation={go.transform.eulerAngles}");
            foreach (Component c in go._components)
            {
                switch (c)
                {
                    case TMPro.TextMeshProUGUI t: parts.Add($"text=\"{t.text}\" color={t.color}"); break;
                    case UI.Image i: parts.Add($"image={(i.sprite != null ? i.sprite.name : "none")} enabled={i.enabled} alpha={i.color.a:0.##}"); break;
                    case UI.Button b: parts.Add($"button interactable={b.interactable}"); break;
                    case UI.Slider s: parts.Add($"slider={s.value:0.##}"); break;
                    case CanvasGroup g: parts.Add($"group alpha={g.alpha:0.##} blocksRaycasts={g.blocksRaycasts} interactable={g.interactable}"); break;
                    case AudioSource a: parts.Add($"audio clip={(a.clip != null ? a.clip.name : "none")} volume={a.volume:0.##} playing={a.isPlaying}"); break;
                }
            }
            return $"{go.name}: {string.Join(", ", parts)}";
        }

        // ---------- objects and lifecycle ----------

        internal static void Register(GameObject go)
        {
            go._scene = _composing ?? ActiveScene;
            _objects.Add(go);
            RefreshActivation(go);
        }

        internal static IEnumerable<GameObject> Live() => _objects.ToArray().Where(go =>
        {
            if (go._destroyed || go.IsAsset) return false;
            SceneData scene = go.transform.root.gameObject._scene;
            return scene != null && scene.loaded;
        });

        internal static IEnumerable<T> FindAll<T>() where T : Object
        {
            foreach (GameObject go in Live().Where(g => g.activeInHierarchy))
            {
                if (go is T self) yield return self;
                foreach (T c in go._components.Where(c => !c._destroyed).OfType<T>())
                    yield return c;
            }
        }

        internal static void OnComponentAdded(Component component)
        {
            if (!(component is Behaviour b)) return;
            _behaviours.Add(b);
            GameObject go = component.gameObject;
            if (_suspend == 0 && _composing == null && go._wasActive && go.activeInHierarchy)
                Wake(b);
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!b._awoken || !b.gameObject._wasActive) return;
            if (b.enabled && !b._enabledCalled)
            {
                b._enabledCalled = true;
                Send(b, "OnEnable");
            }
            else if (!b.enabled && b._enabledCalled)
            {
                b._enabledCalled = false;
                Send(b, "OnDisable");
            }
        }

        /// <summary>Sends Awake/OnEnable to what has become active in the subtree and OnDisable to what no longer is.</summary>
        internal static void RefreshActivation(GameObject root)
        {
            foreach (Transform t in root.transform.Walk())
            {
                GameObject go = t.gameObject;
                bool now = !go._destroyed && _suspend == 0 && _composing == null && !go.IsAsset && go.activeInHierarchy;
                if (now && !go._wasActive)
                {
                    go._wasActive = true;
                    foreach (Behaviour b in go._components.OfType<Behaviour>().ToList())
                    {
                        if (!go.activeInHierarchy) break;
                        Wake(b);
                    }
                }
                else if (!now && go._wasActive)
                {
                    go._wasActive = false;
                    foreach (Behaviour b in go._components.OfType<Behaviour>().ToList())
                    {
                        if (b._enabledCalled)
                        {
                            b._enabledCalled = false;
                            Send(b, "OnDisable");
                        }
                        StopCoroutines(b as MonoBehaviour);
                    }
                }
            }
        }

        private static void Wake(Behaviour b)
        {
            if (b._destroyed) return;
            if (!b._awoken)
            {
                b._awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b._enabledCalled && b.gameObject.activeInHierarchy && !b._destroyed)
            {
                b._enabledCalled = true;
                Send(b, "OnEnable");
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj is null || obj._destroyed) return;
            _destroys.Add((obj, _time + Math.Max(0f, delay)));
        }

        private static void DestroyNow(Object obj)
        {
            if (obj is null || obj._destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    List<GameObject> tree = go.transform.Walk().Select(t => t.gameObject).ToList();
                    tree.ForEach(g => g._dying = true);
                    RefreshActivation(go);
                    foreach (GameObject g in tree)
                    {
                        foreach (Component c in g._components.ToList())
                            DestroyComponent(c);
                        g._destroyed = true;
                        _objects.Remove(g);
                    }
                    go.transform.Detach();
                    break;
                case Component component:
                    if (component is Behaviour b && b._enabledCalled)
                    {
                        b._enabledCalled = false;
                        Send(b, "OnDisable");
                    }
                    DestroyComponent(component);
                    component.gameObject._components.Remove(component);
                    break;
                default:
                    obj._destroyed = true;
                    break;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                StopCoroutines(b as MonoBehaviour);
                if (b._awoken) Send(b, "OnDestroy");
                _behaviours.Remove(b);
            }
            c._destroyed = true;
        }

        private static void RunMessage(string message)
        {
            foreach (Behaviour b in _behaviours.ToArray())
                if (b._started && b.isActiveAndEnabled)
                    Send(b, message);
        }

        private static object Send(Behaviour target, string message)
        {
            MethodInfo method = FindMessage(target.GetType(), message, 0);
            return method == null ? null : Call(target, method, Array.Empty<object>());
        }

        private static MethodInfo FindMessage(Type type, string message, int parameters)
        {
            if (_messages.TryGetValue((type, message + parameters), out MethodInfo cached))
                return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == parameters);
            return _messages[(type, message + parameters)] = found;
        }

        private static object Call(object target, MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
                return null;
            }
        }

        // ---------- coroutines ----------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { _owner = owner, _lastFrame = FrameCount };
            c._stack.Push(routine);
            _coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine c)
        {
            if (c != null) c._done = true;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            if (owner is null) return;
            foreach (Coroutine c in _coroutines.Where(c => ReferenceEquals(c._owner, owner)))
                c._done = true;
        }

        private static bool IsReady(Coroutine c)
        {
            switch (c._waitingFor)
            {
                case WaitForSeconds _: return _time >= c._resumeAt - 1e-6;
                case WaitUntil w: return w._predicate();
                case Coroutine other: return other._done;
                // An AsyncOperation yielded by a coroutine lands here and resumes it on the next
                // frame whether or not the load is done, unlike Unity, which resumes it only once
                // isDone is true.
                default: return true;
            }
        }

        private static void Advance(Coroutine c)
        {
            while (!c._done)
            {
                IEnumerator top = c._stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    c._done = true;
                    return;
                }
                if (c._done) return;
                if (!moved)
                {
                    c._stack.Pop();
                    if (c._stack.Count == 0) c._done = true;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    c._stack.Push(nested);
                    continue;
                }
                c._waitingFor = current;
                if (current is WaitForSeconds wait)
                    c._resumeAt = _time + wait._seconds;
                return;
            }
        }

        // ---------- scenes ----------

        internal static bool HasScene(string name) => name != null && _scenes.ContainsKey(name);

        private static void Activate(string name)
        {
            SceneData old = ActiveScene;
            foreach (GameObject go in _objects.Where(o => o.transform.parent == null && o._scene == old).ToList())
                DestroyNow(go);
            old.loaded = false;

            var scene = new SceneData(name);
            ActiveScene = scene;
            Output.WriteLine($"[scene] {name}");
            _composing = scene;
            try
            {
                _scenes[name]();
            }
            finally
            {
                _composing = null;
            }
            foreach (GameObject go in _objects.Where(o => o.transform.parent == null && o._scene == scene).ToList())
                RefreshActivation(go);
            SceneManager.activeSceneChanged?.Invoke(new Scene(old), new Scene(scene));
        }

        // ---------- serialization ----------

        private static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                FieldInfo field = t.GetField(name, flags) ?? t.GetField($"<{name}>k__BackingField", flags);
                if (field != null) return field;
            }
            throw new MissingFieldException(type.Name, name);
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        yield return f;
        }

        private static bool IsSerializable(Type type) => (type.Attributes & TypeAttributes.Serializable) != 0 && !type.IsPrimitive && !type.IsEnum;

        /// <summary>As Unity's serializer does, an unset string, array, list or [Serializable] class field holds an empty value.</summary>
        internal static void FillSerializedDefaults(object target, int depth = 0)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                Type type = f.FieldType;
                if (type == typeof(string))
                    f.SetValue(target, string.Empty);
                else if (type.IsArray)
                    f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    f.SetValue(target, Activator.CreateInstance(type));
                else if (type.IsClass && !type.IsAbstract && !typeof(Object).IsAssignableFrom(type) && IsSerializable(type) && depth < 7)
                {
                    // Nested [Serializable] fields are filled only while depth is under 7, whereas
                    // Unity's serializer goes down to a depth limit of 10.
                    object value = RuntimeHelpers.GetUninitializedObject(type);
                    FillSerializedDefaults(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original is ScriptableObject asset)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(asset.GetType(), true);
                CopySerialized(asset, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                copy.name = asset.name + "(Clone)";
                return copy;
            }

            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            _suspend++;
            GameObject root;
            try
            {
                root = CloneTree(source, map);
                root.name = source.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Behaviour)
                        CopySerialized(pair.Key, pair.Value, map);
                if (parent != null)
                    root.transform.SetParent(parent, worldPositionStays);
                else
                    root._scene = _composing ?? ActiveScene;
            }
            finally
            {
                _suspend--;
            }
            RefreshActivation(root);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name);
            map[source] = copy;
            copy.SetActive(source.activeSelf);
            foreach (Component c in source._components.Where(c => !c._destroyed))
            {
                if (c is Transform t)
                {
                    if (t is RectTransform) copy.AddComponent<RectTransform>();
                    // Only the local position and rotation carry over to the copy, whereas Unity's
                    // Instantiate copies the whole Transform, including scale and RectTransform
                    // layout.
                    copy.transform.localPosition = t.localPosition;
                    copy.transform.eulerAngles = t.eulerAngles;
                    map[t] = copy.transform;
                    continue;
                }
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                clone._gameObject = copy;
                if (c is Behaviour b) ((Behaviour)clone).enabled = b.enabled;
                copy._components.Add(clone);
                OnComponentAdded(clone);
                map[c] = clone;
                if (!(c is Behaviour)) CopySerialized(c, clone, map);
            }
            for (int i = 0; i < source.transform.childCount; i++)
                CloneTree(source.transform.GetChild(i).gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        private static readonly object Skip = new object();

        private static void CopySerialized(object source, object target, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
            {
                object value = CopyValue(f.GetValue(source), map);
                if (value != Skip) f.SetValue(target, value);
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string _: return value;
                case Array array:
                    Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return copy;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) list.Add(CopyValue(item, map));
                return list;
            }
            if (IsSerializable(type))
            {
                object copy = RuntimeHelpers.GetUninitializedObject(type);
                CopySerialized(value, copy, map);
                return copy;
            }
            return type.IsValueType ? value : Skip;
        }

        // ---------- input ----------

        private static bool Point<T>(string name, Action<T> send)
        {
            GameObject go = Find(name);
            if (go == null || !go.activeInHierarchy) return false;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.blocksRaycasts) return false;
            }
            // The event goes only to the nearest object up the parents that has an active handler.
            // Unity sends clicks this way, but it sends pointer enter and exit to each object from
            // the hovered one up to the common parent of the old and new hover.
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                var handlers = t.gameObject._components.OfType<T>().Where(h => h is Behaviour b && b.isActiveAndEnabled).ToList();
                if (handlers.Count == 0) continue;
                handlers.ForEach(send);
                return true;
            }
            return false;
        }

        private static void SendInput(string message, Vector2 value)
        {
            foreach (InputSystem.PlayerInput input in FindAll<InputSystem.PlayerInput>().ToList())
                foreach (Behaviour b in input.gameObject._components.OfType<Behaviour>().ToList())
                {
                    MethodInfo method = FindMessage(b.GetType(), message, 1);
                    if (method != null && b.isActiveAndEnabled)
                        Call(b, method, new object[] { new InputSystem.InputValue(value) });
                }
        }
    }

    public sealed class SceneData
    {
        internal readonly string name;
        internal bool loaded = true;

        internal SceneData(string name) { this.name = name; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly SceneData _data;

        internal Scene(SceneData data) { _data = data; }

        public string name => _data?.name;
        public bool IsValid() => _data != null;
    }

    public static class SceneManager
    {
        /// <summary>
        /// Only activeSceneChanged is offered; Unity's sceneLoaded and sceneUnloaded events have no
        /// counterpart in this class.
        /// </summary>
        public static UnityEngine.Events.UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() => new Scene(Engine.ActiveScene);

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!Engine.HasScene(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new AsyncOperation(sceneName);
            Engine._loads.Add(op);
            return op;
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal readonly string _sceneName;

        internal AsyncOperation(string sceneName) { _sceneName = sceneName; }

        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}
