// Part of the engine stand-in: the frame loop and object lifecycle. Engine.Step is the stand-in's entry
// point for a host (the example, the tests): it runs one frame. Not part of the real engine's API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> sceneObjects = new List<GameObject>();
        static readonly HashSet<GameObject> keptOnLoad = new HashSet<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methodCache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        static readonly HashSet<string> lifecycle = new HashSet<string> { "Awake", "OnEnable", "Start", "FixedUpdate", "Update", "LateUpdate", "OnGUI", "OnDisable", "OnDestroy" };
        static float fixedAccumulator;
        static string pendingLevel;
        internal static int suspendLifecycle;

        class InvokeEntry { public MonoBehaviour owner; public string method; public float time; }

        /// <summary>Builds the scene of the named level; the host sets it. Called at the end of the frame that asked for the load.</summary>
        public static Action<string> SceneLoader;

        /// <summary>Runs one frame of the given real duration.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.BeginFrame(deltaTime);
            Input.BeginFrame();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                CallAll("FixedUpdate");
            }
            Time.deltaTime = frameDelta;
            CallAll("Update");
            RunInvokes();
            // A coroutine started during Update that yields null resumes after this same Update,
            // where Unity waits for the next frame. One waiting on any other value, such as a
            // number or WaitForFixedUpdate, never resumes here. Unity resumes a plain value after
            // the next frame's Update, and WaitForFixedUpdate after FixedUpdate.
            RunCoroutines(c => c.waitingOn == null || (c.waitingOn is WaitForSeconds && Time.time >= c.resumeTime) || (c.waitingOn is Coroutine w && w.done) || (c.waitingOn is AsyncOperation op && op.isDone));
            CallAll("LateUpdate");
            RunGUI();
            RunCoroutines(c => c.waitingOn is WaitForEndOfFrame);
            EndOfFrame();
        }

        /// <summary>Runs frames for the given number of seconds of game time.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0f; t < seconds; t += deltaTime) Step(deltaTime);
        }

        /// <summary>Destroys every object and clears all engine state, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in sceneObjects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            sceneObjects.Clear(); keptOnLoad.Clear(); behaviours.Clear(); coroutines.Clear(); pendingDestroys.Clear(); invokes.Clear();
            fixedAccumulator = 0f; pendingLevel = null; SceneLoader = null;
            Time.Reset();
            Input.Reset();
            Random.Reset();
            Application.Reset();
        }

        /// <summary>The host quits: every live behaviour gets OnApplicationQuit, as the engine sends before it closes.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray()) if (!mb.destroyed && mb.awoken) Call(mb, "OnApplicationQuit", null);
        }

        internal static void RequestLevel(string name) { pendingLevel = name; }

        internal static IEnumerable<GameObject> SceneObjects() { return sceneObjects.ToArray(); }

        internal static bool IsAsset(GameObject go) { return !go.inScene; }

        internal static void Register(GameObject go) { if (suspendLifecycle == 0) AddToScene(go); }

        internal static void AddToScene(GameObject go) { if (!go.inScene) { go.inScene = true; sceneObjects.Add(go); } }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb) || suspendLifecycle > 0 || IsAsset(c.gameObject)) return;
            behaviours.Add(mb);
            if (c.gameObject.activeInHierarchy) Activate(mb);
        }

        /// <summary>Brings a freshly built tree into the scene: registers it and runs Awake/OnEnable.</summary>
        internal static void Introduce(GameObject root)
        {
            List<MonoBehaviour> added = new List<MonoBehaviour>();
            foreach (GameObject go in root.Subtree())
            {
                AddToScene(go);
                foreach (Component c in go.components) if (c is MonoBehaviour mb && !behaviours.Contains(mb)) { behaviours.Add(mb); added.Add(mb); }
            }
            foreach (MonoBehaviour mb in added) if (!mb.destroyed && mb.gameObject.activeInHierarchy) Activate(mb);
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake", null); }
            if (mb.enabled && !mb.enableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy) { mb.enableCalled = true; Call(mb, "OnEnable", null); }
        }

        static void Deactivate(MonoBehaviour mb)
        {
            if (!mb.enableCalled) return;
            mb.enableCalled = false;
            Call(mb, "OnDisable", null);
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (IsAsset(go)) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (nowActive) Activate(mb);
                else { Deactivate(mb); StopCoroutines(mb); }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.gameObject == null || IsAsset(mb.gameObject) || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) Activate(mb);
            else Deactivate(mb);
        }

        internal static void KeepOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Marking a child object keeps its whole root tree across loads here. Unity applies
            // DontDestroyOnLoad only to root objects and logs a warning for a child.
            if (go != null) keptOnLoad.Add(go.transform.root.gameObject);
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (ReferenceEquals(obj, null)) return;
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                List<GameObject> tree = new List<GameObject>(go.Subtree());
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToArray()) if (c is MonoBehaviour mb) Deactivate(mb);
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy", null);
                        Forget(c);
                    }
                go.transform.DetachForDestroy();
                foreach (GameObject g in tree) { g.destroyed = true; g.inScene = false; sceneObjects.Remove(g); keptOnLoad.Remove(g); }
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb) { Deactivate(mb); if (mb.awoken) Call(mb, "OnDestroy", null); }
                Forget(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb) { behaviours.Remove(mb); StopCoroutines(mb); CancelInvokes(mb); }
        }

        static void EndOfFrame()
        {
            foreach (var pair in pendingDestroys.ToArray())
                if (pair.Value <= Time.time) { pendingDestroys.Remove(pair); DestroyNow(pair.Key); }
            if (pendingLevel != null)
            {
                string level = pendingLevel;
                pendingLevel = null;
                foreach (GameObject go in sceneObjects.ToArray())
                    if (go.transform.parent == null && !keptOnLoad.Contains(go)) DestroyNow(go);
                Application.loadedLevelName = level;
                if (SceneLoader != null) SceneLoader(level);
                else Debug.LogWarning("No scene loader for level " + level);
                // Every script gets 0 as the level index, where Unity passes the build index of
                // the level just loaded.
                foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.isActiveAndEnabled) Call(mb, "OnLevelWasLoaded", 0);
            }
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (mb.started || mb.destroyed || !mb.awoken || !mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    any = true;
                    if (Call(mb, "Start", null) is IEnumerator e) StartCoroutine(mb, e);
                }
            }
        }

        /// <summary>Hands OnGUI a KeyDown event for each key that went down this frame, then a Repaint.</summary>
        static void RunGUI()
        {
            // Only KeyDown events for keys pressed this frame and one Repaint reach OnGUI. Unity
            // also calls OnGUI with a Layout event before each event and sends mouse and KeyUp
            // events, none of which happen here.
            List<Event> events = new List<Event>();
            foreach (KeyCode key in Input.KeysDown()) events.Add(new Event { type = EventType.KeyDown, keyCode = key });
            events.Add(new Event { type = EventType.Repaint });
            foreach (Event e in events)
            {
                Event.current = e;
                CallAll("OnGUI");
            }
            Event.current = null;
        }

        static void CallAll(string method)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Call(mb, method, null);
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            if (methodCache.TryGetValue(key, out MethodInfo found)) return found;
            int most = lifecycle.Contains(name) ? 0 : 1;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= most && !m.IsGenericMethodDefinition) { found = m; break; }
            methodCache[key] = found;
            return found;
        }

        internal static bool HasMethod(object target, string name) { return FindMethod(target.GetType(), name) != null; }

        /// <summary>Calls a method by name, as the engine does for its messages; exceptions are logged.</summary>
        internal static object Call(object target, string name, object value)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 1 ? new[] { value } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static bool Send(GameObject go, string name, object value)
        {
            bool found = false;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && HasMethod(mb, name)) { found = true; Call(mb, name, value); }
            return found;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { Finish(c); return; }
            object wait = c.routine.Current;
            if (wait is IEnumerator nested) wait = StartCoroutine(c.owner, nested);
            c.waitingOn = wait;
            if (wait is WaitForSeconds ws) c.resumeTime = Time.time + ws.seconds;
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
        }

        static void RunCoroutines(Predicate<Coroutine> ready)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && ready(c)) Advance(c);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.ToArray()) if (c.owner == (object)owner) Finish(c);
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time)
        {
            invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + time });
        }

        internal static void CancelInvokes(MonoBehaviour owner)
        {
            invokes.RemoveAll(i => i.owner == (object)owner);
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry i in invokes.ToArray())
            {
                if (i.time > Time.time || !invokes.Contains(i)) continue;
                invokes.Remove(i);
                Call(i.owner, i.method, null);
            }
        }
    }
}
