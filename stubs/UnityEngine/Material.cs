// Stand-in for Unity's Material, Shader, Texture, Texture2D, Font and TextAsset: assets that keep their values.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Shader : Object
    {
        // host side: the properties the shader declares ("_MainTex", "_Color", ...).
        public string[] properties = { "_MainTex", "_Color" };
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        public Shader() { }
        public Shader(string name, params string[] props) { this.name = name; if (props.Length > 0) properties = props; } // host side
        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader s;
            if (!known.TryGetValue(name, out s)) { s = new Shader(name); known[name] = s; } // no shader files here: every name exists
            return s;
        }
    }

    public class Material : Object
    {
        Shader sh;
        public string[] shaderKeywords = new string[0];
        Dictionary<string, object> values = new Dictionary<string, object>();
        Material valuesOwner; // a memberwise copy (Instantiate) shares `values` until its first write

        public Material(Shader shader) { valuesOwner = this; sh = shader; name = shader == null ? "" : shader.name; }
        public Material(Material source)
        {
            valuesOwner = this; sh = source.sh; name = source.name;
            shaderKeywords = (string[])source.shaderKeywords.Clone();
            values = new Dictionary<string, object>(source.values);
        }
        public Shader shader { get { return sh; } set { sh = value; } }

        Dictionary<string, object> Own()
        {
            if (valuesOwner != this) { values = new Dictionary<string, object>(values); valuesOwner = this; }
            return values;
        }

        // A property exists when the shader declares it or a value was set.
        public bool HasProperty(string p) { return values.ContainsKey(p) || (sh != null && Array.IndexOf(sh.properties, p) >= 0); }
        public void SetVector(string p, Vector4 v) { Own()[p] = v; }

        public void EnableKeyword(string k) { if (!IsKeywordEnabled(k)) { var l = new List<string>(shaderKeywords); l.Add(k); shaderKeywords = l.ToArray(); } }
        public bool IsKeywordEnabled(string k) { return Array.IndexOf(shaderKeywords, k) >= 0; }
    }

    public class Texture : Object
    {
        public int width, height; // host side: the size read from the image file
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class TextAsset : Object
    {
        byte[] data = new byte[0];
        public TextAsset() { }
        public TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; } // host side: the file's contents
        public byte[] bytes { get { return data; } }
        public string text { get { return Encoding.UTF8.GetString(data); } } // a leading byte order mark stays, as in Unity
        public override string ToString() { return text; }
    }
}
