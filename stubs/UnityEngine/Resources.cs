// Stand-in for Unity's Resources: files under <dataPath>/Resources, prefabs read from the XML format in DESIGN.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        internal static Object Load(string path, Type systemTypeInstance)
        {
            string dir = Path.Combine(Application.dataPath, "Resources");
            string file = FindFile(dir, path, systemTypeInstance);
            if (file == null) return null;
            Object asset;
            if (!cache.TryGetValue(file, out asset) || !asset)
            {
                asset = CreateAsset(Path.GetFileNameWithoutExtension(file), Path.GetExtension(file), File.ReadAllBytes(file));
                cache[file] = asset;
            }
            return Fit(asset, systemTypeInstance);
        }

        public static ResourceRequest LoadAsync(string path)
        {
            ResourceRequest r = new ResourceRequest();
            Engine.RunNextFrame(() => { try { r.asset = Load(path); } finally { r.Finish(); } });
            return r;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Clears every cached asset, whether or not it is still in use; Unity unloads only
            // assets that nothing references. A later Load here builds a new object rather than
            // returning the one already held.
            cache.Clear();
            AsyncOperation op = new AsyncOperation();
            Engine.RunNextFrame(op.Finish);
            return op;
        }

        internal static void Reset() { cache.Clear(); }

        // Resources/<path>.<ext> whose asset kind suits the type; names compare without case, as in Unity.
        static string FindFile(string dir, string path, Type type)
        {
            string[] parts = path.Replace('\\', '/').Split('/');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (parts[i].Length == 0) continue;
                string next = null;
                if (!Directory.Exists(dir)) return null;
                foreach (string d in Directory.GetDirectories(dir))
                    if (string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase)) { next = d; if (Path.GetFileName(d) == parts[i]) break; }
                if (next == null) return null;
                dir = next;
            }
            if (!Directory.Exists(dir)) return null;
            string name = parts[parts.Length - 1];
            foreach (string f in Directory.GetFiles(dir))
                if (string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase) && Suits(KindOf(Path.GetExtension(f)), type))
                    return f;
            return null;
        }

        internal static Type KindOf(string ext)
        {
            switch (ext.ToLowerInvariant())
            {
                case ".prefab": return typeof(GameObject);
                case ".ttf": case ".otf": return typeof(Font);
                case ".png": case ".jpg": return typeof(Texture2D);
                case ".wav": case ".ogg": case ".mp3": return typeof(AudioClip);
                // Any other extension, a .mat or .asset file included, loads here as a TextAsset
                // of its raw bytes, where Unity would import it as its own asset type.
                default: return typeof(TextAsset);
            }
        }
        internal static bool Suits(Type kind, Type wanted)
        {
            return wanted == null || wanted.IsAssignableFrom(kind) || (kind == typeof(GameObject) && typeof(Component).IsAssignableFrom(wanted));
        }
        // A component type asked of a prefab gives the root's component.
        internal static Object Fit(Object asset, Type wanted)
        {
            if (asset is GameObject && wanted != null && typeof(Component).IsAssignableFrom(wanted)) return ((GameObject)asset).GetComponent(wanted);
            return asset;
        }

        // Builds the asset of a file's kind (placeholders for fonts, images and sounds: no decoding).
        internal static Object CreateAsset(string name, string ext, byte[] bytes)
        {
            Type kind = KindOf(ext);
            if (kind == typeof(GameObject)) return PrefabReader.Read(name, bytes);
            if (kind == typeof(Font)) return new Font(name);
            if (kind == typeof(Texture2D))
            {
                bool png = bytes.Length >= 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
                // Only a PNG's stated size is read, from its header. A JPG, or bytes too short for
                // that header, gives a 2 by 2 texture, where Unity would report the image's real
                // size.
                int w = png ? (bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19]) : 2;
                int h = png ? (bytes[20] << 24 | bytes[21] << 16 | bytes[22] << 8 | bytes[23]) : 2;
                Texture2D t = new Texture2D(w, h);
                t.name = name;
                return t;
            }
            if (kind == typeof(AudioClip)) return new AudioClip(name, 0f);
            TextAsset text = new TextAsset(bytes);
            text.name = name;
            return text;
        }
    }

    // The prefab XML: <GameObject name layer tag active> holding child GameObjects and components
    // (elements named by type, attributes setting public fields or properties).
    static class PrefabReader
    {
        internal static GameObject Read(string assetName, byte[] bytes)
        {
            XmlDocument doc = new XmlDocument();
            using (MemoryStream ms = new MemoryStream(bytes)) doc.Load(ms);
            XmlElement rootEl = doc.DocumentElement;
            if (rootEl == null || rootEl.Name != "GameObject") throw new FormatException("Prefab " + assetName + ": the root element must be GameObject");
            List<KeyValuePair<object, XmlElement>> pending = new List<KeyValuePair<object, XmlElement>>();
            Engine.assetDepth++;
            GameObject root;
            try { root = Build(rootEl, null, pending); }
            finally { Engine.assetDepth--; }
            if (!rootEl.HasAttribute("name")) root.name = assetName;
            foreach (KeyValuePair<object, XmlElement> p in pending)
                foreach (XmlAttribute a in p.Value.Attributes) Set(p.Key, a.Name, a.Value, root);
            return root;
        }

        static GameObject Build(XmlElement el, Transform parent, List<KeyValuePair<object, XmlElement>> pending)
        {
            GameObject g = new GameObject(el.GetAttribute("name"), true);
            if (parent != null) g.transform.SetParent(parent, false);
            if (el.HasAttribute("layer")) g.layer = int.Parse(el.GetAttribute("layer"), CultureInfo.InvariantCulture);
            if (el.HasAttribute("tag")) g.tag = el.GetAttribute("tag");
            if (el.HasAttribute("active")) g.SetActive(bool.Parse(el.GetAttribute("active")));
            HashSet<Component> claimed = new HashSet<Component>();
            foreach (XmlNode n in el.ChildNodes)
            {
                XmlElement c = n as XmlElement;
                if (c == null) continue;
                if (c.Name == "GameObject") { Build(c, g.transform, pending); continue; }
                Type t = Engine.FindType(c.Name);
                if (t == null) { Debug.LogError("Prefab: unknown component type " + c.Name); continue; }
                Component comp = null;
                foreach (Component have in g.components) if (have.GetType() == t && !claimed.Contains(have)) { comp = have; break; }
                if (comp == null) comp = g.AddComponent(t);
                claimed.Add(comp);
                pending.Add(new KeyValuePair<object, XmlElement>(comp, c));
            }
            return g;
        }

        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static void Set(object target, string member, string text, GameObject root)
        {
            Type t = target.GetType();
            FieldInfo f = t.GetField(member, Members);
            PropertyInfo p = f == null ? t.GetProperty(member, Members) : null;
            if (f == null && (p == null || !p.CanWrite)) { Debug.LogWarning("Prefab: " + t.Name + " has no member " + member); return; }
            object v = Convert(text, f != null ? f.FieldType : p.PropertyType, root);
            if (f != null) f.SetValue(target, v); else p.SetValue(target, v, null);
        }

        static float[] Floats(string s)
        {
            string[] parts = s.Split(',');
            float[] r = new float[4];
            for (int i = 0; i < parts.Length && i < 4; i++) r[i] = float.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
            if (parts.Length < 4 && parts.Length > 0) r[3] = parts.Length == 3 ? 1f : r[3];
            return r;
        }

        internal static object Convert(string s, Type type, GameObject root)
        {
            if (type == typeof(string)) return s;
            if (type == typeof(bool)) return bool.Parse(s);
            if (type.IsEnum) return Enum.Parse(type, s, true);
            if (type.IsPrimitive) return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
            if (type == typeof(Vector2)) { float[] v = Floats(s); return new Vector2(v[0], v[1]); }
            if (type == typeof(Vector3)) { float[] v = Floats(s); return new Vector3(v[0], v[1], v[2]); }
            if (type == typeof(Vector4)) { float[] v = Floats(s); return new Vector4(v[0], v[1], v[2], v[3]); }
            if (type == typeof(Quaternion))
            {
                float[] v = Floats(s);
                return s.Split(',').Length == 4 ? new Quaternion(v[0], v[1], v[2], v[3]) : Quaternion.Euler(v[0], v[1], v[2]);
            }
            if (type == typeof(Color)) { float[] v = Floats(s); return new Color(v[0], v[1], v[2], v[3]); }
            if (type == typeof(Rect)) { float[] v = Floats(s); return new Rect(v[0], v[1], v[2], v[3]); }
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                string[] parts = s.Length == 0 ? new string[0] : s.Split(';');
                IList list = type.IsArray ? (IList)Array.CreateInstance(et, parts.Length) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < parts.Length; i++)
                {
                    object e = Convert(parts[i], et, root);
                    if (type.IsArray) list[i] = e; else list.Add(e);
                }
                return list;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (s.Length == 0) return null;
                Transform at = root.transform.Find(s);
                if (at != null)
                {
                    if (type == typeof(GameObject)) return at.gameObject;
                    if (typeof(Component).IsAssignableFrom(type)) return at.gameObject.GetComponent(type);
                }
                // Not in this prefab: another asset by its resource path.
                return Resources.Load(s, type);
            }
            MethodInfo implicitOp = type.GetMethod("op_Implicit", new[] { typeof(int) });
            if (implicitOp != null) return implicitOp.Invoke(null, new object[] { int.Parse(s, CultureInfo.InvariantCulture) });
            throw new FormatException("Prefab: can't set a " + type.Name + " from '" + s + "'");
        }
    }
}
