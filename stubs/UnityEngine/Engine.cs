// Stand-in for Unity's player loop (UnityEngine): the scene's objects, MonoBehaviour messages found
// by name, coroutines, Time, Instantiate's cloning and deferred Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now;
        internal static int frames;
        // Every frame lasts captureDeltaTime, so runs are repeatable.
        public static float captureDeltaTime { get; set; } = 1f / 60f;
        /// <summary>
        /// Unlike Unity, where captureDeltaTime starts at 0 and deltaTime then follows real time
        /// scaled by timeScale, deltaTime here always equals captureDeltaTime, even when that is
        /// set to 0, and there is no timeScale.
        /// </summary>
        public static float deltaTime => captureDeltaTime;
        public static float time => (float)now;
        public static int frameCount => frames;
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
    }

    internal static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static bool buildingPrefab, loading;
        internal static string sceneToLoad;

        internal static void Register(GameObject g) => objects.Add(g);
        internal static GameObject[] Objects() => objects.Where(g => !g.destroyed && g.inScene).ToArray();

        // Every component of type T on the scene's objects, active or not.
        internal static T[] Components<T>() => Objects().SelectMany(g => g.components.OfType<T>()).ToArray();

        static IEnumerable<MonoBehaviour> Behaviours() => Components<MonoBehaviour>();

        internal static object Send(Component c, string message, params object[] args)
        {
            var type = c.GetType();
            if (!messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                messages[(type, message)] = method;
            }
            if (method == null) return null;
            try
            {
                var result = method.Invoke(c, args);
                // Any message that returns an IEnumerator becomes a coroutine here. Unity allows
                // this only for some messages, such as Start, and reports an error for Awake or
                // Update written as coroutines.
                if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void SendToAll(string message, params object[] args)
        {
            foreach (var mb in Behaviours())
                if (mb.enabledValue && mb.go.activeInHierarchy && !mb.destroyed) Send(mb, message, args);
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour mb && c.go.activeInHierarchy) AwakenOrQueue(mb);
        }

        // While a scene loads, Awake waits until all its objects are built.
        static void AwakenOrQueue(MonoBehaviour mb)
        {
            if (loading) pendingAwake.Add(mb); else Awaken(mb);
        }

        static void Awaken(MonoBehaviour mb)
        {
            if (mb.awoken || mb.destroyed) return;
            mb.awoken = true;
            Send(mb, "Awake");
            if (mb.enabledValue && mb.go.activeInHierarchy) Send(mb, "OnEnable");
        }

        internal static void EnabledChanged(Behaviour b, bool value)
        {
            if (!(b is MonoBehaviour mb)) return;
            if (!value) { if (mb.awoken) Send(mb, "OnDisable"); }
            else if (!mb.awoken) Awaken(mb);
            else Send(mb, "OnEnable");
        }

        static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; i++) list.AddRange(list[i].transform.children.Select(t => t.gameObject));
            return list;
        }

        // Applies a change to activeSelf or the parent and sends the messages of what it switched.
        internal static void ChangeHierarchy(GameObject root, Action change)
        {
            var subtree = Subtree(root);
            var before = subtree.Select(g => g.activeInHierarchy).ToArray();
            change();
            for (int i = 0; i < subtree.Count; i++)
            {
                bool after = subtree[i].activeInHierarchy;
                if (after == before[i]) continue;
                foreach (var mb in subtree[i].components.OfType<MonoBehaviour>().ToArray())
                {
                    if (after)
                    {
                        if (!mb.awoken) AwakenOrQueue(mb);
                        else if (mb.enabledValue) Send(mb, "OnEnable");
                    }
                    else if (mb.awoken)
                    {
                        if (mb.enabledValue) Send(mb, "OnDisable");
                        StopCoroutines(mb);
                    }
                }
            }
        }

        internal static void FinishLoading()
        {
            loading = false;
            var pending = pendingAwake.ToArray();
            pendingAwake.Clear();
            foreach (var mb in pending) if (mb.go.activeInHierarchy) Awaken(mb);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var co in coroutines) if (co.owner == (object)mb) co.done = true;
        }

        static void Advance(Coroutine co)
        {
            co.waitingOn = null;
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (!more) { co.stack.Pop(); continue; }
                var current = top.Current;
                if (current is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitingOn = current is WaitForSeconds w ? (object)(Time.now + w.seconds - 1e-6) : current ?? (object)Time.frames;
                return;
            }
            co.done = true;
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            switch (co.waitingOn)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case int frame: return !endOfFrame && frame < Time.frames;
                case double until: return !endOfFrame && Time.now >= until;
                case AsyncOperation op: return !endOfFrame && op.isDone;
                case Coroutine other: return !endOfFrame && other.done;
                default: return !endOfFrame;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (!co.done && (!co.owner || !co.owner.go.activeInHierarchy)) co.done = true;
                if (!co.done && Ready(co, endOfFrame)) Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void Frame()
        {
            Time.frames++;
            Time.now += Time.captureDeltaTime;
            Input.BeginFrame();
            foreach (var mb in Behaviours())
            {
                if (mb.started || !mb.enabledValue || !mb.go.activeInHierarchy || mb.destroyed) continue;
                mb.started = true;
                Send(mb, "Start");
            }
            AudioSource.Tick();
            Physics.Step();
            foreach (var mb in Behaviours())
                if (mb.started && mb.enabledValue && mb.go.activeInHierarchy && !mb.destroyed) Send(mb, "Update");
            RunCoroutines(false);
            foreach (var mb in Behaviours())
                if (mb.started && mb.enabledValue && mb.go.activeInHierarchy && !mb.destroyed) Send(mb, "LateUpdate");
            Rendering.PostProcessing.PostProcessLayer.RenderAll();
            RunCoroutines(true);
            Photon.Pun.PhotonNetwork.Tick();
            ProcessDestroys();
            if (sceneToLoad != null) SceneManagement.SceneManager.Load();
            Input.EndFrame();
            Screen.EndFrame();
        }

        internal static void Destroy(Object o)
        {
            if (o && !toDestroy.Contains(o)) toDestroy.Add(o);
        }

        internal static void ProcessDestroys()
        {
            var list = toDestroy.ToArray();
            toDestroy.Clear();
            foreach (var o in list) DestroyNow(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject g)
            {
                var subtree = Subtree(g);
                foreach (var child in subtree)
                    foreach (var mb in child.components.OfType<MonoBehaviour>().ToArray())
                        if (mb.awoken && mb.enabledValue && child.activeInHierarchy) Send(mb, "OnDisable");
                foreach (var child in subtree)
                    foreach (var c in child.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.awoken) { Send(mb, "OnDestroy"); StopCoroutines(mb); }
                        c.destroyed = true;
                    }
                g.transform.parentValue?.children.Remove(g.transform);
                g.transform.parentValue = null;
                foreach (var child in subtree) { child.destroyed = true; objects.Remove(child); }
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb && mb.awoken)
                {
                    if (mb.enabledValue && c.go.activeInHierarchy) Send(mb, "OnDisable");
                    Send(mb, "OnDestroy");
                    StopCoroutines(mb);
                }
                c.destroyed = true;
                c.go.components.Remove(c);
            }
            else o.destroyed = true;
        }

        internal static void DestroyScene()
        {
            foreach (var g in Objects()) if (g.transform.parent == null) DestroyNow(g);
        }

        // Instantiate: copies the hierarchy and points references inside it at the copies.
        internal static GameObject Clone(GameObject source, Transform parent)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (var g in Subtree(source))
            {
                map[g] = g.ShallowCopy();
                foreach (var c in g.components) map[c] = c.ShallowCopy();
            }
            // Every instance field of every copy keeps the source's value, private and
            // non-serialized fields included, with references into the hierarchy pointed at the
            // copies. Unity's Instantiate carries over only serialized fields, so there the others
            // start from their initializers.
            foreach (var copy in map.Values.ToArray())
                for (var t = copy.GetType(); t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(copy, Remap(f.GetValue(copy), map));
            var root = (GameObject)map[source];
            root.transform.parentValue = null;
            foreach (var copy in map.Values)
            {
                if (copy is GameObject g) { g.inScene = !buildingPrefab; g.destroyed = false; Register(g); }
                if (copy is Component c) c.AfterClone();
            }
            root.transform.SetParent(parent, false);
            foreach (var g in Subtree(root))
                if (g.activeInHierarchy)
                    foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray()) AwakenOrQueue(mb);
            return root;
        }

        static object Remap(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return value;
                case Array a:
                    var et = a.GetType().GetElementType();
                    if (et.IsPrimitive || et.IsEnum) return a.Clone();
                    var na = Array.CreateInstance(et, a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                    return na;
                case IList l when value.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in l) nl.Add(Remap(item, map));
                    return nl;
                case IDictionary d when value.GetType().IsGenericType:
                    return Activator.CreateInstance(value.GetType(), d);
            }
            var type = value.GetType();
            if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.Assembly != typeof(object).Assembly && type.Namespace != "UnityEngine")
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(value, Remap(f.GetValue(value), map));
            }
            return value;
        }

        internal static void Clear()
        {
            foreach (var g in objects.ToArray()) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
            objects.Clear(); coroutines.Clear(); toDestroy.Clear(); pendingAwake.Clear();
            loading = buildingPrefab = false; sceneToLoad = null;
            Physics.Clear();
            Time.now = 0; Time.frames = 0;
        }
    }
}
