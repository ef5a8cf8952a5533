// Stand-in for Unity's SystemInfo and PlayerPrefs: facts about this machine, prefs kept in memory.
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        static string uid;
        public static string deviceModel { get { return "PC"; } }
        // a stable id for this machine: a hash of its name and first network address
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (uid != null) return uid;
                string mac = "";
                try { foreach (var n in NetworkInterface.GetAllNetworkInterfaces()) { mac = n.GetPhysicalAddress().ToString(); if (mac.Length > 0) break; } } catch (Exception) { }
                byte[] h = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + mac));
                return uid = Convert.ToHexString(h).ToLowerInvariant();
            }
        }
        public static string operatingSystem { get { return Environment.OSVersion.VersionString; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        // no graphics device: the stand-in reports none
        public static int graphicsMemorySize { get { return 0; } }
        public static string graphicsDeviceName { get { return "None"; } }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
        public static void SetString(string key, string value) { prefs[key] = value; }
        public static string GetString(string key, string dflt) { object v; return prefs.TryGetValue(key, out v) && v is string ? (string)v : dflt; }
        public static void DeleteAll() { prefs.Clear(); }
    }

    // host side: Engine.Reset calls this to clear the leaf stand-ins' static state between tests.
    internal static class LeafStatics
    {
        internal static void Reset()
        {
            AndroidSdk.Reset(); PlayerPrefs.DeleteAll();
            GUI.skin = null; GUI.lastLabel = null;
            RenderSettings.ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
        }
    }
}
