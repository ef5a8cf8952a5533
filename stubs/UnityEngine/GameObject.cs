// Stand-in for Unity's GameObject: components, tag, layer, activation, lookups and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;      // a loaded prefab: not in the scene, gets no calls
        internal bool keepOnLoad;   // DontDestroyOnLoad
        internal bool building;     // being filled by Instantiate: no calls yet
        bool selfActive = true;
        Transform tr;
        string tagName = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Engine.assetDepth > 0) { }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            tr = new Transform();
            Attach(tr);
            if (!asset) Engine.sceneObjects.Add(this);
        }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        public int layer { get; set; }
        /// <summary>
        /// Any string, even a tag not defined in the project, is accepted here and null becomes
        /// Untagged, whereas Unity rejects undefined tags.
        /// </summary>
        public string tag { get { return tagName; } set { tagName = value ?? "Untagged"; } }

        public bool activeSelf { get { return selfActive; } }
        public bool activeInHierarchy
        {
            get { for (Transform t = tr; t != null; t = t.parent) if (!t.gameObject.selfActive) return false; return true; }
        }
        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            Engine.Refresh(this);
        }

        internal void Attach(Component c) { c.go = this; components.Add(c); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return tr;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type need in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (need != null && GetComponent(need) == null) AddComponent(need);
            Component c = Engine.NewComponent(type);
            Attach(c);
            Engine.RefreshComponent(c);
            return c;
        }

        public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        // By the name of its type or of a base type; null when there is none.
        public Component GetComponent(string type)
        {
            foreach (Component c in components)
                if (!c.destroyed)
                    for (Type t = c.GetType(); t != null; t = t.BaseType)
                        if (t.Name == type) return c;
            return null;
        }
        public T[] GetComponents<T>() where T : class
        {
            List<T> r = new List<T>();
            foreach (Component c in components) if (!c.destroyed && c is T) r.Add(c as T);
            return r.ToArray();
        }
        public T GetComponentInChildren<T>() where T : class
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : null;
        }
        public T[] GetComponentsInChildren<T>() where T : class { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
        {
            List<T> r = new List<T>();
            Collect(this, includeInactive, r);
            return r.ToArray();
        }
        static void Collect<T>(GameObject g, bool inactive, List<T> r) where T : class
        {
            if (!inactive && !g.activeInHierarchy) return;
            foreach (Component c in g.components) if (!c.destroyed && c is T) r.Add(c as T);
            foreach (Transform ch in g.tr.children) Collect(ch.gameObject, inactive, r);
        }

        public Camera camera { get { return GetComponent<Camera>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }

        // SendMessage: calls the named method (public or not) on every MonoBehaviour of this object.
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool got = false, live = activeInHierarchy;
            foreach (Component c in components.ToArray())
            {
                if (c.destroyed || !(c is MonoBehaviour)) continue;
                if (Engine.FindMethod(c.GetType(), methodName, value) == null) continue;
                got = true;
                if (live) Engine.CallMethod(c, methodName, value);
            }
            if (!got && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
        }

        // Find by name, or by path ("a/b", "/root/child"); only active scene objects.
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                bool rooted = name.StartsWith("/");
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash), rest = slash < 0 ? "" : path.Substring(slash + 1);
                foreach (GameObject g in Engine.sceneObjects.ToArray())
                {
                    if (g.destroyed || g.name != first || (rooted && g.tr.parent != null)) continue;
                    Transform t = g.tr.Find(rest);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject g in Engine.sceneObjects.ToArray())
                if (!g.destroyed && g.name == name && g.activeInHierarchy) return g;
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // An unknown tag just yields an empty array here, whereas Unity throws for a tag not
            // defined in the project.
            List<GameObject> r = new List<GameObject>();
            foreach (GameObject g in Engine.sceneObjects) if (!g.destroyed && g.tagName == tag && g.activeInHierarchy) r.Add(g);
            return r.ToArray();
        }

        // A primitive: a unit mesh (its corner or pole points), a mesh renderer and the matching collider.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject g = new GameObject(type.ToString());
            // The mesh gets only vertices and no triangles, and every non-cube shape gets the six
            // points at ±0.5 on each axis, so each primitive spans one unit per axis; in Unity the
            // capsule and cylinder are two units tall and the plane is ten units wide and flat.
            List<Vector3> v = new List<Vector3>();
            if (type == PrimitiveType.Cube)
                for (int i = 0; i < 8; i++) v.Add(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
            else
                for (int i = 0; i < 3; i++) { Vector3 a = Vector3.zero; a[i] = 0.5f; v.Add(a); v.Add(-a); }
            Mesh mesh = new Mesh();
            mesh.name = type.ToString();
            mesh.vertices = v.ToArray();
            mesh.RecalculateBounds();
            g.AddComponent<MeshFilter>().sharedMesh = mesh;
            g.AddComponent<MeshRenderer>();
            // Only cubes and spheres get a collider here, so rays pass through the other
            // primitives; Unity gives capsules and cylinders a CapsuleCollider and planes and
            // quads a MeshCollider.
            if (type == PrimitiveType.Cube) g.AddComponent<BoxCollider>();
            else if (type == PrimitiveType.Sphere) g.AddComponent<SphereCollider>();
            return g;
        }

        internal override void OnRealDestroy() { base.OnRealDestroy(); Engine.sceneObjects.Remove(this); }
    }
}
