// Stand-in for the Unity engine (UnityEngine): the player loop. Not a Unity type: the host API the Player drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Host API. The Player (player/) does, in this order:
    //   Engine.SetDataFolder(dir); Engine.SetScreenSize(w, h);      (optional; defaults: per-user folder, 1920x1080)
    //   Engine.RedirectHost("downloads.example", "http://localhost:5001");   (the app's servers, run locally)
    //   Engine.RegisterScene("Splash", () => { ...new GameObject / AddComponent / set fields... });  (build index = order)
    //   Engine.LoadScene("Splash");                                   (builds it now; Awake/OnEnable run after the maker returns)
    //   loop: set input (SetMousePosition, MouseDown/MouseUp, Scroll, KeyDown/KeyUp), then Engine.RunFrame();
    //         stop when Engine.QuitRequested, then Engine.Shutdown() (OnApplicationQuit, OnDisable, OnDestroy).
    // One RunFrame: web requests of earlier frames finish (up to 5 s); time advances by FrameTime; WebClient's requests finish; pending Starts; FixedUpdate; Update; Invoke; coroutines;
    // LateUpdate; canvas update (layout); end-of-frame coroutines; due Destroy calls; a scene load requested during the frame; input reset.
    public static class Engine
    {
        /// <summary>
        /// Game time moves by this fixed step on each RunFrame, however long the frame took in real
        /// time. Unity instead advances by the measured frame time, capped by
        /// Time.maximumDeltaTime.
        /// </summary>
        public static float FrameTime = 1f / 30f;
        public static bool QuitRequested { get; internal set; }
        public static bool FullStackTraces;

        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<MonoBehaviour> s_InvokeOwners = new List<MonoBehaviour>();
        static readonly List<Object> s_Loose = new List<Object>();
        static readonly List<(Object obj, float time)> s_PendingDestroy = new List<(Object, float)>();
        static readonly Queue<Action> s_MainThread = new Queue<Action>();
        static readonly Dictionary<string, (int index, Action maker)> s_Scenes = new Dictionary<string, (int, Action)>();
        static int s_LoadingDepth;
        static string s_PendingScene;
        static AsyncOperation s_PendingSceneOp;
        static bool s_InEndOfFrame;
        static Thread s_MainThreadId;

        internal class Invocation
        {
            public MethodInfo method;
            public float due;
            public float repeat;
        }

        // ---------------- host API ----------------
        public static void SetDataFolder(string dir)
        {
            Directory.CreateDirectory(dir);
            Application.s_PersistentDataPath = Path.GetFullPath(dir);
            PlayerPrefs.Reload();
        }

        // The player the app runs in: the desktop player by default, the WebGL player (its page played by the host) on request.
        public static void SetPlatform(RuntimePlatform platform) => Application.s_Platform = platform;

        // WWW and UnityWebRequest reach only this machine: requests to `host` (e.g. "downloads.example", or
        // "host:port") go to `target` (e.g. "http://localhost:5001"); any other non-local host fails to resolve.
        // The runtime's own web requests (System.Net's WebRequest, under WebClient) to `host` go there too.
        public static void RedirectHost(string host, string target)
        {
            lock (WebAccess.s_Redirects) WebAccess.s_Redirects[host] = target;
            System.Net.WebRequest.RegisterPrefix("http://" + host + "/", WebAccess.Redirected.Creator);
            System.Net.WebRequest.RegisterPrefix("https://" + host + "/", WebAccess.Redirected.Creator);
        }

        public static void RegisterScene(string name, Action maker)
        {
            int index = s_Scenes.TryGetValue(name, out var old) ? old.index : s_Scenes.Count;
            s_Scenes[name] = (index, maker);
        }

        // Loads a scene at once (the host's start). From game code, SceneManager.LoadScene waits for the frame's end.
        public static void LoadScene(string name)
        {
            EnsureInit();
            DoLoadScene(name);
        }

        // Makes live GameObjects from the JSON form of a prefab (see AssetLoader), e.g. for a scene maker.
        public static GameObject BuildObject(string json, Transform parent = null) =>
            AssetLoader.Build(Newtonsoft.Json.Linq.JObject.Parse(json), "GameObject", false, parent);

        public static void SetMousePosition(float x, float y) => Input.s_MousePosition = new Vector3(x, y, 0f);
        public static void MouseDown(int button) => Input.Press(Input.MouseKey(button));
        public static void MouseUp(int button) => Input.Release(Input.MouseKey(button));
        public static void Scroll(float delta) => Input.s_ScrollPending += delta;
        public static void KeyDown(KeyCode key) => Input.Press(key);
        public static void KeyUp(KeyCode key) => Input.Release(key);

        public static void RunFrame()
        {
            EnsureInit();
            // Unity never holds a frame to wait for web requests. Here, a request started in one
            // frame is normally finished by the next, unless it runs past the 5 s limit.
            WebAccess.AwaitPending(5000);
            Time.Advance(FrameTime);
            Input.BeginFrame();
            RunMainThreadQueue();
            // The runtime's async operations (WebClient's) started on the main thread finish too (up to 5 s), their
            // continuations running here as they come.
            for (var wait = System.Diagnostics.Stopwatch.StartNew(); Volatile.Read(ref s_Operations) > 0 && wait.ElapsedMilliseconds < 5000; Thread.Sleep(1))
                RunMainThreadQueue();

            RunStarts();
            // At most ten fixed steps run per frame, and after the frame any backlog larger than
            // ten steps is dropped; Unity limits catch-up through Time.maximumDeltaTime instead.
            // For example, with a frame step of 1/30 s and a fixed step of 1/50 s, frames
            // alternate between one and two FixedUpdate calls.
            for (int steps = 0; steps < 10 && Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time; steps++)
            {
                Time.s_FixedTime += Time.fixedDeltaTime;
                Time.s_InFixed = true;
                CallAll("FixedUpdate");
                if (Physics.autoSimulation) Physics.Simulate(Time.fixedDeltaTime);
                Time.s_InFixed = false;
                RunCoroutines(Phase.Fixed);
            }
            RunStarts();
            CallAll("Update");
            RunInvokes();
            RunMainThreadQueue();
            RunCoroutines(Phase.Update);
            RunStarts();
            CallAll("LateUpdate");
            Canvas.ForceUpdateCanvases();
            s_InEndOfFrame = true;
            RunCoroutines(Phase.EndOfFrame);
            s_InEndOfFrame = false;
            // Due destroys run only after the end-of-frame coroutines, so those coroutines still
            // see objects destroyed during this frame. In Unity, destruction happens before
            // rendering, and so before WaitForEndOfFrame resumes.
            ProcessDestroys(false);
            if (Time.s_FixedTime + Time.fixedDeltaTime * 10 < Time.s_Time) Time.s_FixedTime = Time.s_Time;
            if (s_PendingScene != null)
            {
                string scene = s_PendingScene;
                AsyncOperation op = s_PendingSceneOp;
                s_PendingScene = null;
                s_PendingSceneOp = null;
                DoLoadScene(scene);
                op?.Complete();
            }
            Compact();
            Input.EndFrame();
        }

        // The root GameObjects of every loaded scene (the active one and DontDestroyOnLoad), in creation order.
        public static GameObject[] RootObjects() => SceneObjects().Where(g => g.m_Transform.m_Parent == null).ToArray();

        // Ends the application as Unity does: OnApplicationQuit to every behaviour, then everything is destroyed.
        public static void Shutdown()
        {
            Broadcast("OnApplicationQuit");
            Application.s_Quitting = true;
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
            foreach (Object o in s_Loose.ToArray()) DestroyNow(o);
            PlayerPrefs.Save();
            QuitRequested = true;
        }

        // ---------------- internals ----------------
        static void EnsureInit()
        {
            if (s_MainThreadId != null) return;
            s_MainThreadId = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
        }

        // Async operations of System.Net (WebClient) started on the main thread and not yet completed.
        static int s_Operations;

        sealed class MainThreadContext : SynchronizationContext
        {
            public override void OperationStarted() => Interlocked.Increment(ref s_Operations);
            public override void OperationCompleted() => Interlocked.Decrement(ref s_Operations);
            public override void Post(SendOrPostCallback d, object state) => Engine.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == s_MainThreadId) d(state);
                else
                {
                    var done = new ManualResetEventSlim();
                    Engine.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        // Runs an action on the main thread at the next point of the frame loop.
        internal static void Post(Action a)
        {
            lock (s_MainThread) s_MainThread.Enqueue(a);
        }

        // Runs what was queued before this point (what those post runs at the next point).
        static void RunMainThreadQueue()
        {
            int n;
            lock (s_MainThread) n = s_MainThread.Count;
            for (; n > 0; n--)
            {
                Action a;
                lock (s_MainThread)
                {
                    if (s_MainThread.Count == 0) return;
                    a = s_MainThread.Dequeue();
                }
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void RegisterGameObject(GameObject go) => s_GameObjects.Add(go);
        internal static void RegisterLoose(Object o) => s_Loose.Add(o);

        internal static IEnumerable<GameObject> SceneObjects()
        {
            for (int i = 0; i < s_GameObjects.Count; i++)
            {
                GameObject go = s_GameObjects[i];
                if (!go.m_Destroyed && !go.m_IsAsset) yield return go;
            }
        }
        internal static IEnumerable<Object> LooseObjects() => s_Loose.Where(o => !o.m_Destroyed).ToList();
        internal static int RootIndex(Transform t) =>
            Roots(t.m_GameObject.m_Scene).Select(g => g.m_Transform).ToList().IndexOf(t);
        internal static IEnumerable<GameObject> Roots(Scene scene) =>
            SceneObjects().Where(g => g.m_Transform.m_Parent == null && g.m_Scene == scene);

        static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
                if (!b.m_Destroyed && b.m_Awoken && b.m_GameObject.activeInHierarchy) Messages.Call(b, message, args);
        }

        static void CallAll(string message)
        {
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
                if (b.m_Running && b.m_Started && !b.m_Destroyed) Messages.Call(b, message);
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour b in s_Behaviours.ToArray())
                {
                    if (!b.m_Running || b.m_Started || b.m_Destroyed) continue;
                    b.m_Started = true;
                    any = true;
                    object r = Messages.Call(b, "Start");
                    if (r is IEnumerator routine && b.m_GameObject.activeInHierarchy) b.StartCoroutine(routine);
                }
                if (!any) return;
            }
        }

        // ---- lifecycle ----
        internal static void Register(Component c)
        {
            if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
        }

        internal static void OnComponentAdded(Component c)
        {
            Register(c);
            if (s_LoadingDepth > 0 || !c.m_GameObject.activeInHierarchy) return;
            if (c is MonoBehaviour b) Activate(b);
        }

        static void Activate(MonoBehaviour b)
        {
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                Messages.Call(b, "Awake");
                if (b.m_Destroyed || !b.m_GameObject.activeInHierarchy) return;
            }
            if (b.m_Enabled && !b.m_Running)
            {
                b.m_Running = true;
                Messages.Call(b, "OnEnable");
            }
        }

        static void Deactivate(MonoBehaviour b)
        {
            if (!b.m_Running) return;
            b.m_Running = false;
            Messages.Call(b, "OnDisable");
        }

        internal static void OnBecameActive(GameObject go)
        {
            if (s_LoadingDepth > 0) return;
            foreach (Transform t in go.m_Transform.SelfAndDescendants(x => x.m_GameObject.m_ActiveSelf).ToList())
                foreach (Component c in t.m_GameObject.m_Components.ToArray())
                    if (c is MonoBehaviour b && !b.m_Destroyed && t.m_GameObject.activeInHierarchy) Activate(b);
        }

        internal static void OnBecameInactive(GameObject go)
        {
            foreach (Transform t in go.m_Transform.SelfAndDescendants(x => x == go.m_Transform || x.m_GameObject.m_ActiveSelf).ToList())
                foreach (Component c in t.m_GameObject.m_Components.ToArray())
                    if (c is MonoBehaviour b && !b.m_Destroyed)
                    {
                        Deactivate(b);
                        b.StopAllCoroutines();
                    }
        }

        internal static void OnEnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour b) || b.m_GameObject == null || !b.m_GameObject.activeInHierarchy || s_LoadingDepth > 0) return;
            if (b.m_Enabled) Activate(b);
            else Deactivate(b);
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj.IsAssetObject) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
            if (obj is Transform) { Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead."); return; }
            s_PendingDestroy.Add((obj, Time.s_Time + Math.Max(0f, t)));
        }

        static void ProcessDestroys(bool all)
        {
            if (s_PendingDestroy.Count == 0) return;
            var due = s_PendingDestroy.Where(p => all || p.time <= Time.s_Time).ToList();
            s_PendingDestroy.RemoveAll(p => all || p.time <= Time.s_Time);
            foreach (var p in due) DestroyNow(p.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform tr:
                    Debug.LogError("Can't destroy Transform component of '" + tr.name + "'.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    if (c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
                    break;
                case ScriptableObject so:
                    if (so.m_Awoken) { Messages.Call(so, "OnDisable"); Messages.Call(so, "OnDestroy"); }
                    so.m_Destroyed = true;
                    s_Loose.Remove(so);
                    break;
                default:
                    obj.m_Destroyed = true;
                    s_Loose.Remove(obj);
                    break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                Deactivate(b);
                b.StopAllCoroutines();
                b.m_Invokes.Clear();
                if (b.m_Awoken) Messages.Call(b, "OnDestroy");
            }
            c.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            List<Transform> tree = go.m_Transform.SelfAndDescendants().ToList();
            if (go.activeInHierarchy) OnBecameInactive(go);
            foreach (Transform t in tree)
                foreach (Component c in t.m_GameObject.m_Components.ToArray())
                    if (!(c is Transform) && !c.m_Destroyed) DestroyComponent(c);
            go.m_Transform.DetachFromParent();
            foreach (Transform t in tree)
            {
                t.m_Destroyed = true;
                t.m_GameObject.m_Destroyed = true;
            }
        }

        static void Compact()
        {
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
            s_InvokeOwners.RemoveAll(b => b.m_Destroyed || b.m_Invokes.Count == 0);
        }

        // ---- scenes ----
        internal static void RequestScene(string name, AsyncOperation op)
        {
            s_PendingScene = name;
            s_PendingSceneOp = op;
        }

        static void DoLoadScene(string name)
        {
            if (!s_Scenes.TryGetValue(name, out var entry))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            foreach (GameObject go in SceneObjects().ToList())
                if (go.m_Transform.m_Parent == null && !go.m_Destroyed && go.m_Scene != SceneManager.DontDestroyScene) DestroyNow(go);
            ProcessDestroys(true);
            Scene scene = SceneManager.NewScene(name, entry.index);
            s_LoadingDepth++;
            try { entry.maker?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_LoadingDepth--; }
            foreach (GameObject root in Roots(scene).ToList())
                if (root.m_ActiveSelf && !root.m_Destroyed) OnBecameActive(root);
            SceneManager.RaiseLoaded(scene);
        }

        // ---- coroutines ----
        enum Phase { Fixed, Update, EndOfFrame }

        internal static void StartRoutine(Coroutine co)
        {
            s_Coroutines.Add(co);
            Step(co);
        }

        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Owner != null && (co.m_Owner.m_Destroyed || !co.m_Owner.m_GameObject.activeInHierarchy)) { co.Stop(); return; }
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                    co.Stop();
                    return;
                }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0)
                    {
                        co.Stop();
                        // A routine waiting on this one (yield return StartCoroutine(...)) goes on in the same frame.
                        foreach (Coroutine waiter in s_Coroutines.ToArray())
                            if (!waiter.m_Done && ReferenceEquals(waiter.m_Wait, co)) { waiter.m_Wait = null; Step(waiter); }
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                co.m_Wait = y;
                co.m_WaitFrame = Time.frameCount;
                co.m_WaitInEndOfFrame = s_InEndOfFrame;
                if (y is WaitForSeconds w) co.m_WaitUntil = Time.s_Time + w.m_Seconds;
                return;
            }
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            object w = co.m_Wait;
            switch (w)
            {
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame && !(co.m_WaitInEndOfFrame && co.m_WaitFrame == Time.frameCount);
                case WaitForFixedUpdate _: return phase == Phase.Fixed;
                case WaitForSeconds _: return phase == Phase.Update && Time.s_Time >= co.m_WaitUntil && co.m_WaitFrame < Time.frameCount;
                case Coroutine other: return phase == Phase.Update && other.m_Done;
                case AsyncOperation op: return phase == Phase.Update && op.isDone;
                case CustomYieldInstruction c: return phase == Phase.Update && co.m_WaitFrame < Time.frameCount && !c.keepWaiting;
                default: return phase == Phase.Update && co.m_WaitFrame < Time.frameCount;
            }
        }

        static void RunCoroutines(Phase phase)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done || !Ready(co, phase)) continue;
                co.m_Wait = null;
                Step(co);
            }
        }

        static void RunInvokes()
        {
            foreach (MonoBehaviour b in s_InvokeOwners.ToArray())
            {
                if (b.m_Destroyed) continue;
                foreach (Invocation inv in b.m_Invokes.ToArray())
                {
                    if (inv.due > Time.s_Time || !b.m_Invokes.Contains(inv)) continue;
                    if (inv.repeat > 0f) inv.due += inv.repeat;
                    else b.m_Invokes.Remove(inv);
                    if (b.m_GameObject.activeInHierarchy) Messages.Invoke(b, inv.method, null);
                }
            }
        }
    }
}
