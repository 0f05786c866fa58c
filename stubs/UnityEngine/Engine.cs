// Stand-in for Unity's player loop (Unity is not available here): messages found by reflection (Awake, Start,
// FixedUpdate, Update, OnMouseDown/OnMouseDrag, OnDestroy), coroutines and yield instructions, a
// SynchronizationContext so `await` resumes inside the loop, deferred Destroy, scene loading, and
// Instantiate's copy of serialized fields. `Engine` is the host-facing part: the host registers scenes,
// makes prefabs, steps frames and reads QuitRequested.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Drives the imitated player loop. The host calls Step once per frame, which loads a requested
    /// scene, runs Start, catches up FixedUpdate in 0.02-second steps, then sends mouse messages
    /// and Update, resumes coroutines, runs queued await continuations, IFrameUpdate components and
    /// LateFrame handlers, and finally destroys what Destroy queued. Awake is held back while a
    /// scene or an Instantiate copy is being built (the building count) and is run for the new
    /// objects when the outermost build ends.
    /// </summary>
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static readonly LoopContext context = new LoopContext();
        static int building;
        static float fixedTime;
        static GameObject mouseTarget;
        internal static int frameCount;
        internal static int pendingScene = -1;

        internal static int requests;

        public static bool QuitRequested { get; internal set; }
        /// <summary>Web requests and pings not answered yet (tests step frames once they are in).</summary>
        public static int RequestsInFlight { get { return requests; } }
        public static string ActiveScene { get; private set; }
        /// <summary>Called after Update, coroutines and continuations, once a frame (Mirror's SyncVar pass).</summary>
        public static event Action LateFrame;

        public static string DataPath { set { System.IO.Directory.CreateDirectory(value); Application.dataPath = value; PlayerPrefs.Unload(); } }
        public static void RegisterScene(string name, Action build) { scenes.Add((name, build)); }
        public static IEnumerable<GameObject> Roots()
        {
            return LiveObjects().Where(g => g.transform.parent == null).ToList();
        }

        /// <summary>Marks a hierarchy as a prefab: out of the scene, no messages, kept across scene loads.</summary>
        public static GameObject Prefab(GameObject go)
        {
            foreach (var t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.isPrefab = true;
            return go;
        }

        /// <summary>Destroys every object and forgets scenes, time and input (tests start clean).</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList()) DestroyNow(go);
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); toDestroy.Clear(); scenes.Clear();
            while (context.queue.TryDequeue(out _)) { }
            Time.time = fixedTime = 0; frameCount = 0; pendingScene = -1;
            QuitRequested = false; mouseTarget = null; ActiveScene = null;
            Input.keysDown.Clear(); Input.mousePosition = Input.lastMouse = default;
            Array.Clear(Input.buttons); Array.Clear(Input.buttonsDown);
        }

        /// <summary>Runs a host command inside the loop's context; an exception is logged as Unity would.</summary>
        public static void Invoke(Action action)
        {
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try { action(); }
            catch (Exception e) { LogException(e); }
            finally { SynchronizationContext.SetSynchronizationContext(old); }
        }

        /// <summary>One frame of dt seconds.</summary>
        public static void Step(float dt)
        {
            Invoke(() =>
            {
                frameCount++;
                if (pendingScene >= 0) LoadNow();
                Time.time += dt;
                Time.deltaTime = Time.unscaledDeltaTime = dt;
                Input.mouseDelta = Input.mousePosition - Input.lastMouse;
                Input.lastMouse = Input.mousePosition;

                RunStarts();
                // Unlike Unity, there is no maximum allowed timestep: a long dt runs every
                // 0.02-second FixedUpdate it covers, so a dt of 1 runs about fifty, and deltaTime
                // is not clamped either.
                while (fixedTime + 0.02f <= Time.time)
                {
                    fixedTime += 0.02f;
                    Time.deltaTime = 0.02f;
                    Send("FixedUpdate");
                    Resume(c => c.waiting is WaitForFixedUpdate);
                    RunStarts();
                }
                Time.deltaTime = dt;

                MouseMessages();
                // Only FixedUpdate and Update go through Send; LateUpdate, OnEnable and OnDisable
                // are never sent here, unlike Unity.
                Send("Update");
                Resume(c => c.waiting == null || c.waiting is WaitForSeconds w && Time.time >= w.until
                    || c.waiting is CustomYieldInstruction y && !y.keepWaiting
                    || c.waiting is AsyncOperation op && op.isDone
                    || c.waiting is Coroutine inner && inner.done);
                for (int n = context.queue.Count; n > 0 && context.queue.TryDequeue(out var item); n--)
                    Run(() => item.Item1(item.Item2));
                foreach (var r in LiveObjects().SelectMany(g => g.components).OfType<IFrameUpdate>().ToList()) r.FrameUpdate();
                foreach (var handler in LateFrame?.GetInvocationList() ?? new Delegate[0]) Run(() => ((Action)handler)());
                Resume(c => c.waiting is WaitForEndOfFrame);

                foreach (var o in toDestroy.ToList()) DestroyNow(o);
                toDestroy.Clear();
                Input.keysDown.Clear();
                Array.Clear(Input.buttonsDown);
            });
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return objects.Where(g => !g.destroyed && !g.isPrefab);
        }

        internal static void Register(GameObject go) { objects.Add(go); }

        internal static void ComponentAdded(Component c)
        {
            if (c is not MonoBehaviour mb) return;
            behaviours.Add(mb);
            if (building == 0 && !mb.gameObject.isPrefab && mb.gameObject.activeInHierarchy) Awake(mb);
        }

        internal static void AwakeHierarchy(GameObject go)
        {
            if (building > 0 || go.isPrefab) return;
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>()) Awake(mb);
        }

        static void Awake(MonoBehaviour mb)
        {
            if (mb.awoken || mb.destroyed) return;
            mb.awoken = true;
            Call(mb, "Awake");
        }

        internal static void BeginBuild() { building++; }
        internal static void EndBuild(IEnumerable<GameObject> built)
        {
            if (--building > 0) return;
            foreach (var go in built.ToList())
                if (!go.destroyed && go.activeInHierarchy && !go.isPrefab)
                    foreach (var c in go.components.OfType<MonoBehaviour>().ToList()) Awake(c);
        }

        static void RunStarts()
        {
            foreach (var mb in behaviours.ToList())
                if (!mb.started && mb.awoken && Alive(mb))
                {
                    mb.started = true;
                    if (Call(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
                }
        }

        static bool Alive(MonoBehaviour mb)
        {
            return !mb.destroyed && !mb.gameObject.isPrefab && mb.enabled && mb.gameObject.activeInHierarchy;
        }

        static void Send(string message)
        {
            foreach (var mb in behaviours.ToList())
                if (mb.started && Alive(mb)) Call(mb, message);
        }

        static void MouseMessages()
        {
            // Only OnMouseDown and OnMouseDrag are sent here; OnMouseUp, OnMouseEnter, OnMouseOver
            // and OnMouseExit never are, unlike Unity.
            if (Input.GetMouseButtonDown(0) && Camera.main != null
                && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out var hit, Mathf.Infinity, ~0))
            {
                mouseTarget = hit.collider.gameObject;
                foreach (var mb in mouseTarget.components.OfType<MonoBehaviour>().ToList())
                    if (Alive(mb)) Call(mb, "OnMouseDown");
            }
            else if (Input.GetMouseButton(0) && mouseTarget != null && mouseTarget.activeInHierarchy)
            {
                foreach (var mb in mouseTarget.components.OfType<MonoBehaviour>().ToList())
                    if (Alive(mb)) Call(mb, "OnMouseDrag");
            }
            if (!Input.GetMouseButton(0)) mouseTarget = null;
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static object Call(MonoBehaviour mb, string message)
        {
            var key = (mb.GetType(), message);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = mb.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            if (m == null) return null;
            object result = null;
            Run(() => result = m.Invoke(mb, null));
            return result;
        }

        static void Run(Action a)
        {
            try { a(); }
            catch (Exception e) { LogException(e); }
        }

        internal static void LogException(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            // Only the exception's type, message and first two stack lines are logged, where Unity
            // logs the whole trace.
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + string.Join("\n", (e.StackTrace ?? "").Split('\n').Take(2)));
        }

        // Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner) { foreach (var co in coroutines) if (co.owner == owner) co.done = true; }

        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                if ((co.frame < frameCount || co.waiting is WaitForEndOfFrame) && ready(co)) Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        static void Advance(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool more = false;
                try { more = top.MoveNext(); }
                catch (Exception e) { LogException(e); co.stack.Clear(); break; }
                if (!more) { co.stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waiting = top.Current;
                co.frame = frameCount;
                if (co.waiting is WaitForSeconds w) w.until = Time.time + w.seconds;
                return;
            }
            co.done = true;
        }

        // Destroy
        internal static void DestroyLater(Object obj) { if (obj is not null && !toDestroy.Contains(obj)) toDestroy.Add(obj); }

        static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                go.transform.SetParent(null, false);
                foreach (var c in go.components.ToList()) DestroyNow(c);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.awoken && !mb.gameObject.isPrefab) Call(mb, "OnDestroy");
                    behaviours.Remove(mb);
                }
                c.destroyed = true;
                if (c is not Transform) c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        // Scenes
        internal static void RequestLoad(int index) { pendingScene = index; }
        internal static int SceneIndex(string name) { return scenes.FindIndex(s => s.name == name); }

        static void LoadNow()
        {
            var scene = scenes[pendingScene];
            pendingScene = -1;
            foreach (var go in Roots().Where(g => !g.dontDestroy)) DestroyNow(go);
            ActiveScene = scene.name;
            Debug.Log("Loading scene " + scene.name);
            var before = objects.ToList();
            BeginBuild();
            try { scene.build(); }
            finally { EndBuild(objects.Except(before)); }
        }

        sealed class LoopContext : SynchronizationContext
        {
            public readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { queue.Enqueue((d, state)); }
            public override void Send(SendOrPostCallback d, object state) { d(state); }
            public override SynchronizationContext CreateCopy() { return this; }
        }
    }

    // Components the loop updates itself once a frame (trails record positions, animators play states).
    internal interface IFrameUpdate { void FrameUpdate(); }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal object waiting;
        internal int frame;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds, until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
        public virtual float progress { get { return isDone ? 1 : 0; } }
    }

    // Instantiate: copies a hierarchy with its serialized fields, remapping references inside the copy.
    static class Cloner
    {
        public static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            var srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var made = new List<GameObject>();
            Engine.BeginBuild();
            GameObject copy;
            try
            {
                copy = CopyObjects(srcGo, map, made);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from) CopyFields(from, pair.Value, from.GetType(), map);
                copy.name = srcGo.name + "(Clone)";
                if (parent != null) copy.transform.SetParent(parent, false);
                if (position.HasValue) copy.transform.position = position.Value;
                if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            }
            finally { Engine.EndBuild(made); }
            return original is GameObject ? copy : (Object)map[original];
        }

        static GameObject CopyObjects(GameObject src, Dictionary<object, object> map, List<GameObject> made)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer, m_Active = src.m_Active };
            made.Add(go);
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components.Skip(1)) map[c] = go.AddComponent(c.GetType());
            foreach (var child in src.transform.children)
                CopyObjects(child.gameObject, map, made).transform.SetParent(go.transform, false);
            return go;
        }

        static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f)) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static bool Serialized(FieldInfo f)
        {
            return !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType);
        }

        // What Unity's serializer keeps: no dictionaries, delegates or System structs such as DateTime.
        static bool Serializable(Type t)
        {
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)
                || t.IsDefined(typeof(SerializableAttribute)) && t.Namespace?.StartsWith("System") != true;
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var type = v.GetType();
            if (type.IsValueType) return v;
            if (v is Array a)
            {
                var arr = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                return arr;
            }
            if (v is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (v is UnityEventBase e) return e.CopyPersistent(map);
            var instance = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(v, instance, type, map);
            return instance;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) { Engine.RequestLoad(sceneBuildIndex); }
        public static void LoadScene(string sceneName) { Engine.RequestLoad(Engine.SceneIndex(sceneName)); }
        /// <summary>
        /// There is no allowSceneActivation here: the scene swaps itself in once three frames have
        /// passed, where Unity can hold a load at 0.9 until that flag is set.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new SceneLoad { index = Engine.SceneIndex(sceneName), start = Engine.frameCount };
            Engine.LateFrame += op.Tick;
            return op;
        }

        // Loads over a few frames: progress climbs to 0.9, then the scene is swapped in and isDone.
        sealed class SceneLoad : AsyncOperation
        {
            internal int index, start;
            public override float progress { get { return isDone ? 1 : Mathf.Min(0.9f, (Engine.frameCount - start) * 0.3f); } }
            internal void Tick()
            {
                if (Engine.frameCount - start < 3 || Engine.pendingScene >= 0) return;
                Engine.LateFrame -= Tick;
                Engine.RequestLoad(index);
                Engine.LateFrame += Done;
            }
            void Done()
            {
                if (Engine.pendingScene >= 0) return;
                Engine.LateFrame -= Done;
                isDone = true;
            }
        }
    }
}
