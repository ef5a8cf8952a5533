// Stand-in for Unity's player loop (host side): lifecycle calls by reflection, coroutines, Invoke, deferred destroy, scene reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // host side: the example and the tests drive the engine through this class.
    public static class Engine
    {
        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        internal static int assetDepth; // > 0 while a prefab asset is being built
        static readonly List<Component> live = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Timer> timers = new List<Timer>();
        static List<Action> nextFrame = new List<Action>();
        static readonly List<Action> endOfFrame = new List<Action>();

        class Timer { public Object target; public string method; public float due; }

        // host side: runs one frame of deltaSeconds (unscaled).
        public static void Step(float deltaSeconds)
        {
            Time.Advance(deltaSeconds);
            List<Action> queued = nextFrame; nextFrame = new List<Action>();
            foreach (Action a in queued) Guard(a);
            foreach (Component c in live.ToArray())
                if (c.liveState && !c.started && !c.destroyed)
                {
                    c.started = true;
                    object r = Call(c, "Start");
                    if (r is IEnumerator && c is MonoBehaviour) StartCoroutine((MonoBehaviour)c, (IEnumerator)r);
                }
            // Only Update, LateUpdate and OnGUI run as phases: FixedUpdate is never called in this
            // loop, while Unity calls it zero or more times a frame on a fixed timestep.
            RunPhase("Update");
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && co.Ready()) co.Step();
            coroutines.RemoveAll(co => co.done);
            foreach (Timer t in timers.ToArray())
            {
                if (Time.time < t.due) continue;
                timers.Remove(t);
                // A method name that matches nothing is skipped silently here, while Unity logs an
                // error that the invoked method couldn't be called.
                if (t.target) CallMethod(t.target, t.method, null);
            }
            RunPhase("LateUpdate");
            // OnGUI runs once per frame in this stub; Unity calls it at least twice a frame, once
            // for each GUI event such as Layout and Repaint.
            RunPhase("OnGUI");
            FlushDestroys();
            foreach (Action a in endOfFrame.ToArray()) { endOfFrame.Remove(a); Guard(a); }
            live.RemoveAll(c => c.destroyed);
            Input.EndFrame();
        }

        // host side: clears the scene, timers, time, caches and host settings between tests.
        public static void Reset()
        {
            foreach (GameObject g in sceneObjects.ToArray()) if (!g.destroyed && g.transform.parent == null) DestroyNow(g);
            sceneObjects.Clear(); live.Clear(); coroutines.Clear(); timers.Clear(); pendingDestroys.Clear();
            nextFrame.Clear(); endOfFrame.Clear(); assetDepth = 0;
            Time.Reset(); Input.Reset(); Screen.Reset(); Resources.Reset(); Application.Reset(); Camera.Reset(); LeafStatics.Reset();
        }

        // host side: paths and screen.
        public static void SetDataPath(string path) { Application.dataPathValue = path; }
        public static void SetPersistentDataPath(string path) { Application.persistentPathValue = path; }
        public static void SetScreenSize(int width, int height) { Screen.w = width; Screen.h = height; }

        // host side: input. Touches stay until changed; after a frame Began/Moved become Stationary and Ended ones go.
        public static void SetTouches(params Touch[] touches)
        {
            Input.touches.Clear();
            Input.touches.AddRange(touches);
        }
        public static void SetMouse(Vector3 position, bool leftButton)
        {
            Input.mouse = position;
            Input.buttons[0] = leftButton;
        }

        // host side: every log line, whatever Application.RegisterLogCallback holds.
        public static event Application.LogCallback onLog;
        internal static bool HasLogHook { get { return onLog != null; } }
        internal static void LogHook(string condition, string stackTrace, LogType type)
        {
            Application.LogCallback h = onLog;
            if (h != null) h(condition, stackTrace, type);
        }

        internal static void RunNextFrame(Action a) { nextFrame.Add(a); }
        internal static void RunAtEndOfFrame(Action a) { endOfFrame.Add(a); }
        static void Guard(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

        static void RunPhase(string method)
        {
            foreach (Component c in live.ToArray())
                if (c.liveState && c.started && !c.destroyed) Call(c, method);
        }

        // ---- lifecycle ----
        internal static void Refresh(GameObject g)
        {
            foreach (Component c in g.components.ToArray()) RefreshComponent(c);
            foreach (Transform ch in g.transform.children.ToArray()) Refresh(ch.gameObject);
        }

        internal static void RefreshComponent(Component c)
        {
            GameObject g = c.go;
            if (c.destroyed || g == null || g.isAsset || g.building || g.destroyed) return;
            bool active = g.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                live.Add(c);
                Call(c, "Awake");
                if (c.destroyed || g.destroyed) return;
                active = g.activeInHierarchy;
            }
            bool want = active && (!(c is Behaviour) || ((Behaviour)c).isEnabled);
            if (want && !c.liveState) { c.liveState = true; Call(c, "OnEnable"); }
            else if (!want && c.liveState)
            {
                c.liveState = false;
                Call(c, "OnDisable");
                if (!active && c is MonoBehaviour) StopCoroutines((MonoBehaviour)c);
            }
        }

        internal static Component NewComponent(Type type)
        {
            try { return (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        // ---- destroy ----

        static void FlushDestroys()
        {
            while (pendingDestroys.Count > 0)
            {
                Object[] batch = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (Object o in batch) if (!o.destroyed) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject)
            {
                GameObject g = (GameObject)obj;
                DestroyTree(g);
                g.transform.Unparent();
            }
            else if (obj is Component)
            {
                Component c = (Component)obj;
                if (c is Transform) { Debug.LogError("Can't destroy Transform component of " + c.name); return; }
                DestroyComponent(c);
                if (c.go != null) c.go.components.Remove(c);
            }
            else obj.OnRealDestroy();
        }

        static void DestroyTree(GameObject g)
        {
            foreach (Component c in g.components.ToArray()) DestroyComponent(c);
            foreach (Transform ch in g.transform.children.ToArray()) DestroyTree(ch.gameObject);
            g.OnRealDestroy();
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c.liveState) { c.liveState = false; Call(c, "OnDisable"); }
            if (c.awoken) Call(c, "OnDestroy");
            if (c is MonoBehaviour) { StopCoroutines((MonoBehaviour)c); CancelInvoke((MonoBehaviour)c, null); }
            c.OnRealDestroy();
        }

        // Roots of the scene not kept by DontDestroyOnLoad go (a level change).
        internal static void UnloadScene()
        {
            foreach (GameObject g in sceneObjects.ToArray())
                if (!g.destroyed && g.transform.parent == null && !g.keepOnLoad) DestroyNow(g);
        }

        // ---- coroutines and timers ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = owner, routine = routine };
            co.Step();
            if (!co.done) coroutines.Add(co);
            return co;
        }

        // A routine waiting on one that just ended goes on at once, as in Unity.
        internal static void ResumeWaiters(Coroutine finished)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && co.waitFor == finished) { co.lastFrame = -1; co.Step(); }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines) if (co.owner == (object)owner) co.done = true;
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float time)
        {
            timers.Add(new Timer { target = target, method = method, due = Time.time + time });
        }
        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            timers.RemoveAll(t => t.target == (object)target && (method == null || t.method == method));
        }

        // ---- reflection ----
        static readonly Dictionary<(Type, string, Type), MethodInfo> methodCache = new Dictionary<(Type, string, Type), MethodInfo>();
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // The most derived method of that name taking no argument, or one argument fitting value.
        internal static MethodInfo FindMethod(Type type, string name, object value)
        {
            var key = (type, name, value == null ? null : value.GetType());
            MethodInfo found;
            if (methodCache.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(Object) && found == null; t = t.BaseType)
            {
                MethodInfo none = null, one = null;
                foreach (MethodInfo m in t.GetMethods(Declared))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0) none = m;
                    else if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) one = m;
                }
                found = value != null ? (one ?? none) : (none ?? one);
            }
            methodCache[key] = found;
            return found;
        }

        static object Call(Component c, string method) { return CallMethod(c, method, null); }

        // Calls a method by name; a script exception is logged (as Unity does) and the frame goes on.
        internal static object CallMethod(Object target, string method, object value)
        {
            MethodInfo m = FindMethod(target.GetType(), method, value);
            if (m == null) return null;
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { value }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
        // A component type by its name (or full name) across the loaded assemblies.
        internal static Type FindType(string name)
        {
            Type found;
            if (typeCache.TryGetValue(name, out found)) return found;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                    if (t != null && (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t)) { found = t; break; }
                if (found != null) break;
            }
            if (found != null) typeCache[name] = found;
            return found;
        }
    }

    // Instantiate: a deep copy of a hierarchy; serialized fields copied, references into the copy remapped.
    static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (src == null) return original.CloneAsset();
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(src, null, map);
            copy.name = src.name + "(Clone)";
            copy.transform.localPosition = src.transform.position;
            copy.transform.localRotation = src.transform.rotation;
            foreach (KeyValuePair<object, object> kv in map)
                if (kv.Key is Component && !(kv.Key is Transform)) CopyFields(kv.Key, kv.Value, map, 0);
            foreach (object o in map.Values) if (o is GameObject) ((GameObject)o).building = false;
            Engine.Refresh(copy);
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            GameObject g = new GameObject(src.name, false);
            g.building = true;
            map[src] = g;
            map[src.transform] = g.transform;
            g.layer = src.layer; g.tag = src.tag;
            if (!src.activeSelf) g.SetActive(false);
            if (parent != null) g.transform.SetParent(parent, false);
            g.transform.CopyLocal(src.transform);
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component n = Engine.NewComponent(c.GetType());
                g.Attach(n);
                if (c is Behaviour) ((Behaviour)n).isEnabled = ((Behaviour)c).isEnabled;
                map[c] = n;
            }
            foreach (Transform ch in src.transform.children) CopyTree(ch.gameObject, g.transform, map);
            return g;
        }

        // Unity's serialization rule: public or [SerializeField] fields; the engine's own components keep all their fields.
        static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Namespace == "UnityEngine";
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    object v;
                    if (CopyValue(f.GetValue(from), f.FieldType, map, depth, out v)) f.SetValue(to, v);
                }
            }
        }

        // False when Unity would not serialize the value (it keeps what the constructor made).
        static bool CopyValue(object v, Type type, Dictionary<object, object> map, int depth, out object result)
        {
            result = v;
            // A null reference field stays null in the copy; Unity instead fills a null field of a
            // serializable plain class with a new instance when it serializes.
            if (v == null) return !type.IsValueType;
            if (v is Object) { object m; if (map.TryGetValue(v, out m)) result = m; return true; }
            Type vt = v.GetType();
            // Any struct is copied whole here, even one without [Serializable]; Unity serializes a
            // custom struct only when it carries that attribute.
            if (vt.IsValueType || v is string) return true;
            if (depth > 8 || v is Delegate) return false;
            // Elements that are themselves arrays or lists are copied too, through the recursive
            // calls below; Unity does not serialize nested collections such as jagged arrays or
            // lists of lists, so in Unity such a field keeps what the constructor made.
            if (v is Array)
            {
                Array a = (Array)v;
                if (a.Rank != 1) return false;
                Array n = Array.CreateInstance(vt.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { object e; if (CopyValue(a.GetValue(i), vt.GetElementType(), map, depth + 1, out e)) n.SetValue(e, i); }
                result = n; return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList l = (IList)v, n = (IList)Activator.CreateInstance(vt);
                Type et = vt.GetGenericArguments()[0];
                foreach (object x in l) { object e; if (CopyValue(x, et, map, depth + 1, out e)) n.Add(e); }
                result = n; return true;
            }
            if (!vt.IsDefined(typeof(SerializableAttribute), false) || (vt.Namespace != null && vt.Namespace.StartsWith("System"))) return false;
            object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
            ConstructorInfo ctor = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null) ctor.Invoke(copy, null);
            CopyFields(v, copy, map, depth + 1);
            result = copy; return true;
        }
    }
}
