// Stand-in for the Unity engine: the player loop (lifecycle by name, coroutines, physics, scene loads,
// Instantiate) and the small host side that runs it (EngineHost). Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        public readonly string name;
        public SceneData(string name) { this.name = name; }
    }

    /// <summary>The host side: what Unity's player does for a game, kept small.</summary>
    public static class EngineHost
    {
        public static float FrameTime = 0.02f;
        public static void RegisterScene(string name, Action build) => Engine.builders[name] = build;
        public static void RunFrame() => Engine.Frame();
        public static void RunSeconds(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-4));
            for (int i = 0; i < frames; i++) Engine.Frame();
        }
        public static void Reset() => Engine.Reset();
        /// <summary>A GameObject kept out of every scene: never updated, Instantiate puts its clones in the scene.</summary>
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            Engine.Unregister(go);
            Engine.prefabs.Add(go);
            return go;
        }
        public static void SetAxis(string axis, float value) => Input.axes[axis] = value;
        /// <summary>The mouse button is down during the next frame.</summary>
        public static void Click(int button = 0) => Input.down[button] = true;
        /// <summary>A touch seen during the next frame.</summary>
        public static void Touch(int fingerId, Vector2 position, TouchPhase phase) =>
            Input.current.Add(new Touch { fingerId = fingerId, position = position, phase = phase });
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal static readonly List<GameObject> prefabs = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object obj, double due)> destroyQueue = new List<(Object, double)>();
        internal static readonly List<AsyncOperation> pendingLoads = new List<AsyncOperation>();
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        internal static SceneData active = new SceneData("Untitled"), persistent = new SceneData("DontDestroyOnLoad");
        internal static bool building;
        internal static double time, unscaledTime;
        internal static int frame;

        internal static void Reset()
        {
            foreach (GameObject g in live.Concat(prefabs))
            {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
            }
            live.Clear(); prefabs.Clear(); coroutines.Clear(); destroyQueue.Clear(); pendingLoads.Clear();
            builders.Clear(); touching.Clear();
            active = new SceneData("Untitled"); persistent = new SceneData("DontDestroyOnLoad");
            building = false; time = unscaledTime = 0; frame = 0;
            Time.timeScale = 1f; Time.deltaTime = 0f;
            Input.axes.Clear(); Input.current.Clear(); Array.Clear(Input.down);
            Screen.fullScreen = false;
            EventSystems.EventSystem.current = null;
            SceneManager.loaded = null;
            Random.InitState(12345);
        }

        internal static void Register(GameObject g, SceneData scene)
        {
            g.scene = scene;
            if (scene != null && !live.Contains(g)) live.Add(g);
        }
        internal static void Unregister(GameObject g) { g.scene = null; live.Remove(g); }
        internal static IEnumerable<GameObject> Loaded() => live.ToArray().Where(g => !g.destroyed && g.scene != null);
        static IEnumerable<GameObject> Tree(GameObject g) =>
            new[] { g }.Concat(g.transform.children.ToArray().SelectMany(c => Tree(c.gameObject)));

        // ---------- lifecycle ----------
        static MethodInfo Find(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (methods.TryGetValue(key, out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                m = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
            return methods[key] = m;
        }

        internal static bool Call(Component c, string name, object arg = null, int args = 0)
        {
            MethodInfo m = Find(c.GetType(), name, args);
            if (m == null) return false;
            try { m.Invoke(c, args == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return true;
        }

        internal static bool Message(Component c, string name, object value)
        {
            MethodInfo m = value != null ? Find(c.GetType(), name, 1) ?? Find(c.GetType(), name, 0) : Find(c.GetType(), name, 0) ?? Find(c.GetType(), name, 1);
            if (m == null) return false;
            var ps = m.GetParameters();
            object arg = ps.Length == 0 ? null : value;
            // A string argument is converted to the parameter's type here, so "send Obj SetSpeed
            // 2" reaches a float parameter; Unity's SendMessage passes the value as it is.
            if (ps.Length == 1 && arg is string s && ps[0].ParameterType != typeof(string))
                arg = Convert.ChangeType(s, ps[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
            try { m.Invoke(c, ps.Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return true;
        }

        static void Wake(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (!c.awoken) { c.awoken = true; Call(c, "Awake"); }
            if (c is Behaviour b && b.m_Enabled && !c.live && !c.destroyed && c.gameObject.activeInHierarchy)
            {
                c.live = true;
                Call(c, "OnEnable");
            }
        }

        static void Sleep(Component c)
        {
            if (!c.live) return;
            c.live = false;
            Call(c, "OnDisable");
        }

        internal static void Activate(GameObject root)
        {
            foreach (GameObject g in Tree(root))
                if (g.activeInHierarchy)
                    foreach (Component c in g.components.ToArray()) Wake(c);
        }

        static void Deactivate(GameObject root)
        {
            foreach (GameObject g in Tree(root))
            {
                foreach (Component c in g.components.ToArray()) Sleep(c);
                foreach (Coroutine co in coroutines) if (co.owner != null && co.owner.gameObject == g) co.done = true;
            }
        }

        internal static void SetActive(GameObject g, bool value)
        {
            if (g.selfActive == value) return;
            bool was = g.activeInHierarchy;
            g.selfActive = value;
            if (was == g.activeInHierarchy || g.scene == null || building) return;
            if (value) Activate(g); else Deactivate(g);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (building || b.gameObject.scene == null || !b.gameObject.activeInHierarchy || !b.awoken) return;
            if (b.m_Enabled) Wake(b); else Sleep(b);
        }

        internal static void Reparented(GameObject g, bool wasActive)
        {
            SceneData scene = g.transform.parentT != null ? g.transform.parentT.gameObject.scene : g.scene;
            foreach (GameObject t in Tree(g)) { if (scene == null) Unregister(t); else Register(t, scene); }
            if (scene == null || building) return;
            if (!wasActive && g.activeInHierarchy) Activate(g);
            else if (wasActive && !g.activeInHierarchy) Deactivate(g);
        }

        internal static Component AddComponent(GameObject g, Type type)
        {
            // Only the first type named by each RequireComponent is added here, while Unity's
            // attribute can name up to three.
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && g.GetComponent(req.m_Type0) == null) AddComponent(g, req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = g;
            if (c is Transform t)
            {
                // a RectTransform takes the place of the plain Transform
                Transform old = g.transform;
                t.localPosition = old.localPosition; t.localRotation = old.localRotation; t.localScale = old.localScale;
                t.parentT = old.parentT;
                if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = t;
                t.children.AddRange(old.children);
                foreach (Transform ch in t.children) ch.parentT = t;
                g.components[g.components.IndexOf(old)] = t;
                g.transform = t;
                old.destroyed = true;
                return t;
            }
            g.components.Add(c);
            if (g.scene != null && !building) Wake(c);
            return c;
        }

        // ---------- destroy / persist ----------
        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                g.transform.parentT?.children.Remove(g.transform);
                g.transform.parentT = null;
                foreach (GameObject t in Tree(g))
                {
                    foreach (Component c in t.components.ToArray())
                    {
                        Sleep(c);
                        if (c.awoken) Call(c, "OnDestroy");
                        c.destroyed = true;
                        foreach (Coroutine co in coroutines) if (co.owner == c) co.done = true;
                    }
                    t.destroyed = true;
                    live.Remove(t);
                }
            }
            else if (o is Component c && !(c is Transform))
            {
                Sleep(c);
                if (c.awoken) Call(c, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                foreach (Coroutine co in coroutines) if (co.owner == c) co.done = true;
            }
            else o.destroyed = true;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target as GameObject ?? (target as Component)?.gameObject;
            if (g == null || g.scene == null) return;
            // The whole tree of the root is moved to the persistent scene even when a child is
            // passed, whereas Unity does this only for root objects and warns otherwise.
            foreach (GameObject t in Tree(g.transform.root.gameObject)) t.scene = persistent;
        }

        // ---------- Instantiate ----------
        internal static T Instantiate<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Any other Object, such as a ScriptableObject, comes back as the original itself,
            // where Unity returns a copy.
            if (source == null) return original;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(source, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            clone.name = source.name + "(Clone)";
            Transform ct = clone.transform;
            ct.parentT = parent;
            parent?.children.Add(ct);
            if (position.HasValue) { ct.position = position.Value; ct.rotation = rotation ?? Quaternion.identity; }
            SceneData scene = parent != null ? parent.gameObject.scene : active;
            foreach (GameObject t in Tree(clone)) { if (scene != null) Register(t, scene); else prefabs.Add(t); }
            if (scene != null && !building && clone.activeInHierarchy) Activate(clone);
            return original is GameObject ? (T)(Object)clone : (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var g = new GameObject(source.name, false) { tag = source.tag, layer = source.layer, selfActive = source.selfActive, hideFlags = source.hideFlags };
            map[source] = g;
            foreach (Component c in source.components.Where(c => !c.destroyed))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = g;
                g.components.Add(copy);
                if (c is Transform t) g.transform = (Transform)copy;
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.transform.parentT = g.transform;
                g.transform.children.Add(cc.transform);
            }
            return g;
        }

        internal static bool Serialized(FieldInfo f) =>
            !f.IsStatic && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Copyable(f.FieldType);

        static bool Copyable(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)
            || (t.IsArray && Copyable(t.GetElementType()))
            || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Copyable(t.GetGenericArguments()[0]))
            || (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t));

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (Serialized(f)) f.SetValue(to, CloneValue(f.GetValue(from), map));
        }

        static object CloneValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CloneValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when v.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object e in list) copy.Add(CloneValue(e, map));
                    return copy;
            }
            Type type = v.GetType();
            if (type.IsValueType) return v;
            object inst = Activator.CreateInstance(type, true);
            CopyFields(v, inst, map);
            return inst;
        }

        // ---------- coroutines ----------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (owner.gameObject.scene != null && !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { c.done = true; return; }
            object y = c.routine.Current;
            c.yieldFrame = frame;
            if (y is IEnumerator nested) y = StartCoroutine(c.owner, nested);
            c.waitFor = y;
            if (y is WaitForSeconds w) c.wakeAt = time + w.seconds;
            else if (y is WaitForSecondsRealtime r) c.wakeAt = unscaledTime + r.seconds;
        }

        static bool Ready(Coroutine c)
        {
            if (c.yieldFrame == frame) return false;
            switch (c.waitFor)
            {
                case WaitForSeconds _: return time >= c.wakeAt - 1e-6;
                case WaitForSecondsRealtime _: return unscaledTime >= c.wakeAt - 1e-6;
                case WaitUntil u: return u.predicate();
                case Coroutine n: return n.done;
                case AsyncOperation op: return op.isDone;
                // Any other yielded value resumes at the next frame's coroutine step, after
                // Update; this includes values Unity times differently, such as WaitForEndOfFrame
                // or WaitForFixedUpdate.
                default: return true;
            }
        }

        // ---------- the frame ----------
        static IEnumerable<Behaviour> Running()
        {
            foreach (GameObject g in live.ToArray())
                if (!g.destroyed && g.scene != null && g.activeInHierarchy)
                    foreach (Component c in g.components.ToArray())
                        if (c is Behaviour b && b.live && !b.destroyed) yield return b;
        }

        static void Each(string method)
        {
            foreach (Behaviour b in Running().ToArray())
                if (b.live && !b.destroyed && b.started) Call(b, method);
        }

        internal static void Frame()
        {
            frame++;
            Time.deltaTime = EngineHost.FrameTime * Time.timeScale;
            time += Time.deltaTime;
            unscaledTime += EngineHost.FrameTime;
            foreach (Behaviour b in Running().ToArray())
                if (!b.started && b.live && !b.destroyed) { b.started = true; Call(b, "Start"); }
            // FixedUpdate and the physics step run once per frame with the frame's delta, not at
            // Unity's fixed timestep, where they can run zero or more times per frame.
            if (Time.deltaTime > 0f)
            {
                Each("FixedUpdate");
                Physics2D.Step(Time.deltaTime);
            }
            Each("Update");
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && Ready(c)) Advance(c);
            coroutines.RemoveAll(c => c.done);
            Each("LateUpdate");
            foreach (var d in destroyQueue.ToArray())
                if (time >= d.due - 1e-6) { destroyQueue.Remove(d); DestroyNow(d.obj); }
            foreach (AsyncOperation op in pendingLoads.ToArray())
            {
                if (!op.allowSceneActivation) { op.progress = 0.9f; continue; }
                pendingLoads.Remove(op);
                Load(op.sceneName);
                op.progress = 1f;
                op.isDone = true;
            }
            Array.Clear(Input.down);
            Input.current.Clear();
        }

        static void Load(string name)
        {
            SceneData old = active;
            foreach (GameObject g in live.Where(g => g.scene == old && g.transform.parentT == null).ToArray()) DestroyNow(g);
            foreach (GameObject g in live.Where(g => g.scene == old).ToArray()) { g.destroyed = true; live.Remove(g); }
            active = new SceneData(name);
            building = true;
            try
            {
                if (builders.TryGetValue(name, out Action build)) build();
                else Debug.LogWarning($"Scene '{name}' has no builder: an empty scene is loaded");
            }
            catch (Exception e) { Debug.LogException(e); }
            finally { building = false; }
            foreach (GameObject g in live.Where(g => g.scene == active && g.transform.parentT == null).ToArray())
                if (!g.destroyed && g.activeInHierarchy) Activate(g);
            SceneManager.loaded?.Invoke(new Scene(active), LoadSceneMode.Single);
        }

        // ---------- physics: triggers from circle overlaps ----------
        internal static IEnumerable<Collider2D> Colliders() =>
            Loaded().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider2D>()).Where(c => c.enabled);

        internal static void Triggers()
        {
            Collider2D[] all = Colliders().ToArray();
            var now = new HashSet<(Collider2D, Collider2D)>();
            // Any trigger pair on different objects counts here with no Rigidbody2D and no layer
            // filtering, while Unity needs a Rigidbody2D on one of the pair and applies the layer
            // collision matrix; two non-trigger colliders produce nothing here, where Unity can
            // send collision messages.
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                    if ((all[i].isTrigger || all[j].isTrigger) && all[i].gameObject != all[j].gameObject && all[i].Overlaps(all[j]))
                        now.Add((all[i], all[j]));
            foreach (var p in now.Where(p => !touching.Contains(p)).ToArray()) Send(p, "OnTriggerEnter2D");
            foreach (var p in touching.Where(p => !now.Contains(p)).ToArray()) Send(p, "OnTriggerExit2D");
            touching = now;
        }

        static void Send((Collider2D a, Collider2D b) p, string message)
        {
            Deliver(p.a.gameObject, p.b, message);
            Deliver(p.b.gameObject, p.a, message);
        }

        static void Deliver(GameObject g, Collider2D other, string message)
        {
            if (g.destroyed || !g.activeInHierarchy) return;
            foreach (Component c in g.components.ToArray())
                if (c is MonoBehaviour && !c.destroyed && g.activeInHierarchy) Call(c, message, other, 1);
        }
    }
}
