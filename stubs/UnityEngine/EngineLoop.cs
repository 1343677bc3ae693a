// Stand-in for the engine's player loop: the lifecycle, the frame and the scene and asset registry.
// The one stand-in-only entry: the start and the tests register scenes and assets, make prefabs and step frames here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Drives every lifecycle call from one static registry. ComponentAdded, ActivationChanged and
    /// EnabledChanged route scripts into Activate and Deactivate, which send Awake, OnEnable and
    /// OnDisable and keep awakened scripts in _behaviours sorted by execution order. Load holds
    /// activation back until a whole batch is built. Step runs one frame in a fixed order: pending
    /// scene, time, Start, Update, coroutines, LateUpdate, end-of-frame coroutines, trigger
    /// contacts, LateTick, due destroys, then the pending scene again.
    /// </summary>
    public static class EngineLoop
    {
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> _pending = new List<MonoBehaviour>();
        private static readonly List<(Object target, float due)> _destroyQueue = new List<(Object, float)>();
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        private static int _loadDepth;
        private static long _sequence;
        private static string _pendingScene;
        private static AsyncOperation _pendingSceneOperation;

        /// <summary>Runs after the frame's callbacks and coroutines: the tween engine's update.</summary>
        internal static event Action LateTick;

        /// <summary>Runs when the engine's state is reset, so that the stand-ins clear their own.</summary>
        internal static event Action Resetting;

        // ---- the stand-in-only entry ----

        /// <summary>Registers a scene for SceneManager.LoadScene: <paramref name="build"/> makes its objects.</summary>
        public static void RegisterScene(string name, Action build) => _scenes[name] = build;

        /// <summary>Registers an asset for Resources.Load and Addressables under its path or key.</summary>
        public static void RegisterAsset(string path, Object asset) => _assets[path] = asset;

        /// <summary>Makes a prefab: a GameObject outside the scene, which gets no lifecycle until instantiated.</summary>
        public static GameObject Prefab(string name) => new GameObject(name, true);

        /// <summary>Makes objects the way a scene is loaded: all are made and set first, then each gets Awake and OnEnable.</summary>
        public static void Load(Action build)
        {
            _loadDepth++;
            try
            {
                build();
            }
            finally
            {
                _loadDepth--;
            }
            if (_loadDepth > 0)
            {
                return;
            }
            var pending = _pending.OrderBy(mb => mb._executionOrder).ToArray();
            _pending.Clear();
            foreach (var mb in pending)
            {
                if (!mb._destroyed && mb.gameObject.IsInScene && mb.gameObject.activeInHierarchy)
                {
                    Activate(mb);
                }
            }
        }

        /// <summary>Runs one frame of <paramref name="deltaTime"/> seconds.</summary>
        public static void Step(float deltaTime)
        {
            LoadPendingScene();
            Time.Advance(deltaTime);
            foreach (var mb in _behaviours.ToArray())
            {
                if (Runs(mb) && !mb._started)
                {
                    mb._started = true;
                    if (Call(mb, "Start") is System.Collections.IEnumerator routine)
                    {
                        mb.StartCoroutine(routine);
                    }
                }
            }
            // No FixedUpdate pass runs in this stub, unlike the engine, which calls FixedUpdate at
            // a fixed timestep before Update.
            RunCallback("Update");
            Coroutine.Resume(false);
            RunCallback("LateUpdate");
            Coroutine.Resume(true);
            TriggerContacts.Update();
            LateTick?.Invoke();
            ProcessDestroyQueue();
            LoadPendingScene();
        }

        /// <summary>True once the game has called Application.Quit.</summary>
        public static bool QuitRequested => Application.QuitRequested;

        /// <summary>Begins from a fresh, empty scene: every object is dropped, and time and the stand-ins' state start over.</summary>
        public static void Reset()
        {
            foreach (var go in _objects)
            {
                go.MarkDestroyed();
            }
            _objects.Clear();
            _behaviours.Clear();
            _pending.Clear();
            _destroyQueue.Clear();
            _scenes.Clear();
            _assets.Clear();
            _pendingScene = null;
            _pendingSceneOperation = null;
            _loadDepth = 0;
            Coroutine.Reset();
            Time.Reset();
            Application.Reset();
            Resetting?.Invoke();
        }

        // ---- used by the other engine stand-ins ----

        internal static bool TryGetAsset(string path, out Object asset) => _assets.TryGetValue(path, out asset);

        internal static void RegisterObject(GameObject go) => _objects.Add(go);

        internal static IEnumerable<Object> SceneObjects(Type type, bool includeInactive)
        {
            foreach (var go in _objects.ToArray())
            {
                if (!go.IsInScene || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (var c in go.Components)
                {
                    if (type.IsInstanceOfType(c) && !c._destroyed)
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static void ComponentAdded(Component component)
        {
            if (!(component is MonoBehaviour mb))
            {
                return;
            }
            mb._sequence = ++_sequence;
            var order = mb.GetType().GetCustomAttribute<DefaultExecutionOrder>(true);
            mb._executionOrder = order?.order ?? 0;
            if (!mb.gameObject.IsInScene)
            {
                return;
            }
            if (_loadDepth > 0)
            {
                _pending.Add(mb);
            }
            else if (mb.gameObject.activeInHierarchy)
            {
                Activate(mb);
            }
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            if (!go.IsInScene)
            {
                return;
            }
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (mb._destroyed || mb._sequence == 0 || mb.gameObject.activeInHierarchy != active)
                {
                    continue;
                }
                if (active)
                {
                    Activate(mb);
                }
                else
                {
                    Deactivate(mb);
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour mb) || !mb._awoken || mb._destroyed || !mb.gameObject.activeInHierarchy)
            {
                return;
            }
            if (mb.enabled && !mb._onEnabled)
            {
                mb._onEnabled = true;
                Call(mb, "OnEnable");
            }
            else if (!mb.enabled && mb._onEnabled)
            {
                mb._onEnabled = false;
                Call(mb, "OnDisable");
            }
        }

        internal static void ScheduleDestroy(Object target, float delay) => _destroyQueue.Add((target, Time.time + delay));

        internal static void DestroyNow(Object target)
        {
            if (!target)
            {
                return;
            }
            switch (target)
            {
                case GameObject go:
                    var all = go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToArray();
                    var scripts = go.GetComponentsInChildren<MonoBehaviour>(true);
                    foreach (var mb in scripts)
                    {
                        Deactivate(mb);
                    }
                    foreach (var mb in scripts)
                    {
                        if (mb._awoken && !mb._destroyed)
                        {
                            Call(mb, "OnDestroy");
                        }
                    }
                    go.transform.DetachFromParent();
                    foreach (var o in all)
                    {
                        o.MarkDestroyed();
                    }
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component component:
                    if (component is MonoBehaviour script)
                    {
                        Deactivate(script);
                        if (script._awoken)
                        {
                            Call(script, "OnDestroy");
                        }
                    }
                    component.gameObject?.RemoveComponentInternal(component);
                    component.MarkDestroyed();
                    break;
                default:
                    target.MarkDestroyed();
                    break;
            }
        }

        internal static void RequestScene(string name, AsyncOperation operation)
        {
            _pendingScene = name;
            _pendingSceneOperation = operation;
        }

        // ---- internals ----

        private static bool Runs(MonoBehaviour mb) => !mb._destroyed && mb._onEnabled;

        private static void RunCallback(string method)
        {
            foreach (var mb in _behaviours.ToArray())
            {
                if (Runs(mb) && mb._started)
                {
                    Call(mb, method);
                }
            }
        }

        private static void Activate(MonoBehaviour mb)
        {
            if (_loadDepth > 0 && !mb._awoken)
            {
                return;
            }
            if (!mb._awoken)
            {
                mb._awoken = true;
                Register(mb);
                Call(mb, "Awake");
                if (mb._destroyed || !mb.gameObject.activeInHierarchy)
                {
                    return;
                }
            }
            if (mb.enabled && !mb._onEnabled)
            {
                mb._onEnabled = true;
                Call(mb, "OnEnable");
            }
        }

        private static void Deactivate(MonoBehaviour mb)
        {
            if (mb._onEnabled)
            {
                mb._onEnabled = false;
                Call(mb, "OnDisable");
            }
            mb.StopAllCoroutines();
        }

        private static void Register(MonoBehaviour mb)
        {
            int index = _behaviours.Count;
            while (index > 0 && _behaviours[index - 1]._executionOrder > mb._executionOrder)
            {
                index--;
            }
            _behaviours.Insert(index, mb);
        }

        /// <summary>Calls the magic method <paramref name="name"/>, found by name as the engine does; an exception is logged.</summary>
        internal static object Call(Object target, string name)
        {
            var type = target.GetType();
            if (!_methods.TryGetValue((type, name), out var method))
            {
                for (var t = type; method == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                _methods[(type, name)] = method;
            }
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        private static void ProcessDestroyQueue()
        {
            while (true)
            {
                var due = _destroyQueue.Where(d => d.due <= Time.time).ToArray();
                if (due.Length == 0)
                {
                    break;
                }
                _destroyQueue.RemoveAll(d => d.due <= Time.time);
                foreach (var (target, _) in due)
                {
                    DestroyNow(target);
                }
            }
            _objects.RemoveAll(go => go._destroyed);
            _behaviours.RemoveAll(mb => mb._destroyed);
        }

        private static void LoadPendingScene()
        {
            if (_pendingScene == null || (_pendingSceneOperation != null && !_pendingSceneOperation.allowSceneActivation))
            {
                return;
            }
            string name = _pendingScene;
            var operation = _pendingSceneOperation;
            _pendingScene = null;
            _pendingSceneOperation = null;
            if (!_scenes.TryGetValue(name, out var build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (var go in _objects.ToArray())
            {
                if (go.IsInScene && go.transform.parent == null && !go._dontDestroyOnLoad)
                {
                    DestroyNow(go);
                }
            }
            _objects.RemoveAll(go => go._destroyed);
            Load(build);
            operation?.Complete();
        }
    }
}
