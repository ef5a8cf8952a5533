// Stand-in for Unity's AssetBundle: a zip whose entries are laid out like Resources/ (path without extension = asset name).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        readonly Dictionary<string, KeyValuePair<string, byte[]>> entries = new Dictionary<string, KeyValuePair<string, byte[]>>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads a zip archive rather than Unity's bundle format, so any zip opens. A leading
        /// Resources/ is dropped, and entries are then found by their path without extension.
        /// </summary>
        AssetBundle(byte[] zip)
        {
            using (ZipArchive z = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read))
                foreach (ZipArchiveEntry e in z.Entries)
                {
                    if (e.FullName.EndsWith("/")) continue;
                    string path = e.FullName.Replace('\\', '/');
                    if (path.StartsWith("Resources/", StringComparison.OrdinalIgnoreCase)) path = path.Substring(10);
                    string ext = Path.GetExtension(path);
                    string key = path.Substring(0, path.Length - ext.Length);
                    using (Stream s = e.Open()) using (MemoryStream ms = new MemoryStream()) { s.CopyTo(ms); entries[key] = new KeyValuePair<string, byte[]>(ext, ms.ToArray()); }
                }
        }

        public static AssetBundle CreateFromFile(string path)
        {
            if (!File.Exists(path)) { Debug.LogError("AssetBundle.CreateFromFile: no file " + path); return null; }
            return Open(File.ReadAllBytes(path), path);
        }
        public static AssetBundle CreateFromMemoryImmediate(byte[] binary) { return Open(binary, "memory"); }
        static AssetBundle Open(byte[] data, string from)
        {
            try { AssetBundle b = new AssetBundle(data); b.name = Path.GetFileNameWithoutExtension(from); return b; }
            catch (InvalidDataException) { Debug.LogError("AssetBundle: not a bundle: " + from); return null; }
        }

        // An entry's path without extension, or else its file name.
        string Key(string name)
        {
            if (entries.ContainsKey(name)) return name;
            foreach (string k in entries.Keys) if (string.Equals(Path.GetFileName(k), name, StringComparison.OrdinalIgnoreCase)) return k;
            return null;
        }

        public bool Contains(string name) { return !destroyed && Key(name) != null; }
        public Object Load(string name) { return Load(name, typeof(Object)); }
        internal Object Load(string name, Type type)
        {
            string key = destroyed ? null : Key(name);
            if (key == null) return null;
            KeyValuePair<string, byte[]> e = entries[key];
            if (!Resources.Suits(Resources.KindOf(e.Key), type)) return null;
            Object asset;
            if (!loaded.TryGetValue(key, out asset) || !asset)
                loaded[key] = asset = Resources.CreateAsset(Path.GetFileName(key), e.Key, e.Value);
            return Resources.Fit(asset, type);
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (Object o in loaded.Values) if (o) Engine.DestroyNow(o);
            loaded.Clear(); entries.Clear();
            Engine.DestroyNow(this);
        }
    }
}
