// Stand-in-only: Unity's player loop (lifecycle messages, destroys, scene loads), run one frame at a time by the start.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoopRunner
    {
        internal static readonly List<GameObject> liveObjects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static List<Component> deferred;
        static bool orderDirty, listsDirty;
        static long sequence;
        static double fixedAccumulator;
        internal static string pendingScene;

        public static bool QuitRequested { get; internal set; }
        public static int ExitCode { get; internal set; }

        internal static void Register(GameObject go) => liveObjects.Add(go);

        // ---- messages ----
        enum Msg { Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit }
        /// <summary>
        /// Only these nine messages are ever sent in this stub; Unity's loop also sends others,
        /// such as OnGUI and the physics and collision callbacks.
        /// </summary>
        static readonly string[] msgNames = Enum.GetNames(typeof(Msg));
        static readonly Dictionary<Type, MethodInfo[]> methodCache = new Dictionary<Type, MethodInfo[]>();

        internal sealed class Callbacks { internal Delegate[] d = new Delegate[msgNames.Length]; }

        static MethodInfo[] Methods(Type type)
        {
            if (methodCache.TryGetValue(type, out var m)) return m;
            m = new MethodInfo[msgNames.Length];
            for (int i = 0; i < m.Length; i++)
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                {
                    var mi = t.GetMethod(msgNames[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (mi != null) { m[i] = mi; break; }
                }
            return methodCache[type] = m;
        }

        static void Send(Component c, Msg msg)
        {
            if (c is not MonoBehaviour mb) return;
            var mi = Methods(mb.GetType())[(int)msg];
            if (mi == null) return;
            mb.callbacks ??= new Callbacks();
            ref var d = ref mb.callbacks.d[(int)msg];
            if (d == null)
                d = mi.ReturnType == typeof(void) ? Delegate.CreateDelegate(typeof(Action), mb, mi)
                    : Delegate.CreateDelegate(typeof(Func<IEnumerator>), mb, mi);
            try
            {
                if (d is Action a) a();
                else if (((Func<IEnumerator>)d)() is IEnumerator routine && msg == Msg.Start) mb.StartCoroutine(routine);
            }
            catch (Exception e) { Debug.LogException(e, mb); }
        }

        // Calls a parameterless message by name on any object (ScriptableObject Awake/OnEnable...).
        internal static void Invoke(Object o, string name)
        {
            var mi = Methods(o.GetType())[Array.IndexOf(msgNames, name)];
            if (mi == null) return;
            try { mi.Invoke(o, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, o); }
        }

        static bool HasMsg(MonoBehaviour mb, Msg msg) => Methods(mb.GetType())[(int)msg] != null;

        // ---- coming alive / going away ----
        internal static void ComponentAdded(Component c)
        {
            if (deferred != null) deferred.Add(c);
            else Awaken(c);
        }

        static void Awaken(Component c)
        {
            if (c.destroyed || c.m_go == null || !c.m_go.Alive) return;
            if (!c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour mb)
                {
                    mb.sequence = ++sequence;
                    mb.order = ExecutionOrder(mb.GetType());
                    behaviours.Add(mb);
                    orderDirty = true;
                }
                Send(c, Msg.Awake);
            }
            if (c is Behaviour b && b.m_Enabled && !b.enableSent && !c.destroyed && c.m_go.Alive)
            {
                b.enableSent = true;
                Send(c, Msg.OnEnable);
            }
        }

        static void Disable(Behaviour b)
        {
            if (!b.enableSent) return;
            b.enableSent = false;
            Send(b, Msg.OnDisable);
        }

        static readonly Dictionary<Type, int> orderCache = new Dictionary<Type, int>();
        static int ExecutionOrder(Type t)
        {
            if (!orderCache.TryGetValue(t, out int o))
                orderCache[t] = o = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return o;
        }

        // The components of go and its descendants; of the active ones only unless all.
        static void Walk(GameObject go, bool top, List<Component> into, bool all = false)
        {
            if (!top && !all && !go.activeSelfFlag) return;
            into.AddRange(go.components);
            foreach (var child in go.transform.children.ToArray()) Walk(child.m_go, false, into, all);
        }

        internal static void HierarchyActivated(GameObject go)
        {
            var list = new List<Component>();
            Walk(go, true, list);
            foreach (var c in list) ComponentAdded(c);
        }

        internal static void HierarchyDeactivated(GameObject go)
        {
            var list = new List<Component>();
            Walk(go, true, list);
            foreach (var c in list) if (c is Behaviour b) Disable(b);
            foreach (var co in coroutines) if (co.owner != null && list.Contains(co.owner)) co.done = true;
        }

        internal static void EnabledChanged(Behaviour b, bool value)
        {
            if (value) ComponentAdded(b);
            else Disable(b);
        }

        internal static void QueueDestroy(Object obj)
        {
            if (obj is null || obj.destroyed || obj.destroyQueued) return;
            obj.destroyQueued = true;
            pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            listsDirty = true;
            if (obj is GameObject go)
            {
                var list = new List<Component>();
                Walk(go, true, list, true);
                foreach (var c in list) if (c is Behaviour b) Disable(b);
                foreach (var c in list) if (c.awoken && !c.destroyed) Send(c, Msg.OnDestroy);
                foreach (var c in list) { c.destroyed = true; c.m_go.destroyed = true; }
                go.transform.m_parent?.children.Remove(go.transform);
                go.transform.m_parent = null;
            }
            else if (obj is Transform)
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
            else if (obj is Component c)
            {
                if (c is Behaviour b) Disable(b);
                if (c.awoken) Send(c, Msg.OnDestroy);
                c.destroyed = true;
                c.m_go?.components.Remove(c);
            }
            else
            {
                if (obj is ScriptableObject) { Invoke(obj, "OnDisable"); Invoke(obj, "OnDestroy"); }
                obj.destroyed = true;
            }
        }

        // ---- scenes ----
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static void RegisterBuilder(string scene, Action builder) => builders[scene] = builder;
        internal static Scene activeScene = new Scene { name = "" };

        static void LoadPendingScene()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (var go in liveObjects.ToArray())
                if (!go.destroyed && go.transform.m_parent == null && !go.dontDestroy) DestroyNow(go);
            CleanLists();
            activeScene = new Scene { name = name };
            // A scene name with no registered builder still tears down the current scene and
            // leaves an empty one with a console note, unlike Unity, which logs an error and does
            // not load a scene missing from the build.
            if (builders.TryGetValue(name, out var builder)) BuildScene(builder);
            else Console.WriteLine("no scene builder for " + name + ": running an empty scene");
        }

        // Objects made inside a builder wake (Awake, OnEnable) only once it returns, as a loaded scene's do.
        static void BuildScene(Action builder)
        {
            var outer = deferred;
            deferred = new List<Component>();
            try { builder(); }
            catch (Exception e) { Debug.LogException(e); }
            var list = deferred;
            deferred = outer;
            foreach (var c in list) ComponentAdded(c);
        }

        // ---- the frame ----
        static List<MonoBehaviour> Ordered()
        {
            if (listsDirty) CleanLists();
            if (orderDirty)
            {
                behaviours.Sort((a, b) => a.order != b.order ? a.order.CompareTo(b.order) : a.sequence.CompareTo(b.sequence));
                orderDirty = false;
            }
            return new List<MonoBehaviour>(behaviours);
        }

        static void CleanLists()
        {
            behaviours.RemoveAll(b => b.destroyed);
            liveObjects.RemoveAll(g => g.destroyed);
            coroutines.RemoveAll(c => c.done || c.owner == null);
            listsDirty = false;
        }

        static void RunStarts()
        {
            foreach (var mb in Ordered())
                if (!mb.started && !mb.destroyed && mb.isActiveAndEnabled) { mb.started = true; Send(mb, Msg.Start); }
        }

        static void Phase(Msg msg)
        {
            foreach (var mb in Ordered())
            {
                if (mb.destroyed || !mb.isActiveAndEnabled || !HasMsg(mb, msg) && mb.started) continue;
                if (!mb.started) { mb.started = true; Send(mb, Msg.Start); if (mb.destroyed || !mb.isActiveAndEnabled) continue; }
                Send(mb, msg);
            }
        }

        /// <summary>Runs one frame: Start, FixedUpdate, Update, coroutines, LateUpdate, destroys, a pending scene load.</summary>
        public static void RunFrame()
        {
            if (pendingScene != null) LoadPendingScene();
            Time.BeginFrame();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            while (Time.fixedDeltaTime > 0 && fixedAccumulator >= Time.fixedDeltaTime - 1e-6)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                // No physics simulation follows these FixedUpdate passes and no rendering follows
                // LateUpdate, unlike Unity, which simulates physics after each fixed step and
                // renders the frame after LateUpdate.
                Phase(Msg.FixedUpdate);
            }
            Phase(Msg.Update);
            foreach (var co in coroutines.ToArray()) co.Step();
            Phase(Msg.LateUpdate);
            EndOfFrame();
            Input.EndFrame();
        }

        static void EndOfFrame()
        {
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
            if (pendingScene != null) LoadPendingScene();
            CleanLists();
        }

        /// <summary>Ends the game as Unity does on quit: OnApplicationQuit, then every object is destroyed.</summary>
        public static void Shutdown()
        {
            foreach (var mb in Ordered()) if (!mb.destroyed && mb.isActiveAndEnabled) Send(mb, Msg.OnApplicationQuit);
            foreach (var go in liveObjects.ToArray())
                if (!go.destroyed && go.transform.m_parent == null) DestroyNow(go);
            pendingDestroy.Clear();
            pendingScene = null;
            CleanLists();
        }
    }
}
