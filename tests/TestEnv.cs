// Test helper: tests/Data, temp folders removed after each test, copies of the game's data, the scene in development mode.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class TestEnv
{
    // tests/Data, beside this file.
    public static readonly string DataDir = Path.Combine(Here(), "Data");
    static string Here([CallerFilePath] string file = "") { return Path.GetDirectoryName(file); }

    static readonly List<string> temps = new List<string>();

    // A new empty folder under the system temp folder, removed by Cleanup.
    public static string TempDir(string prefix)
    {
        string dir = Path.Combine(Path.GetTempPath(), prefix + "-" + Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        temps.Add(dir);
        return dir;
    }

    // Every file under from copied to the same place under to.
    public static void CopyDir(string from, string to)
    {
        foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string dst = Path.Combine(to, Path.GetRelativePath(from, f));
            Directory.CreateDirectory(Path.GetDirectoryName(dst));
            File.Copy(f, dst, true);
        }
    }

    // A data folder like the build's: a new temp folder holding the test output's folders named (Resources, StreamingAssets).
    public static string GameData(string prefix, params string[] folders)
    {
        string data = TempDir(prefix);
        foreach (string folder in folders) CopyDir(Path.Combine(AppContext.BaseDirectory, folder), Path.Combine(data, folder));
        return data;
    }

    // The data folder's Config.xml pointing the CDN (version.xml) and the crash report (crash) at a test server.
    public static void WriteConfig(string data, string serverUrl)
    {
        File.WriteAllText(Path.Combine(data, "Resources", "BinaryData", "Config", "Config.xml"),
            "<Config cdnUrl=\"" + serverUrl + "version.xml\" crashReportUrl=\"" + serverUrl + "crash\" crashMaxLength=\"4096\"/>");
    }

    // The engine reset, on a new empty documents folder (returned).
    public static string FreshEngine(string docsPrefix)
    {
        Engine.Reset();
        string docs = TempDir(docsPrefix);
        Engine.SetPersistentDataPath(docs);
        return docs;
    }

    // The scene in development mode (Boot.lua from StreamingAssets running), one frame run.
    public static void BuildDevScene(float dt)
    {
        BuildSetting.ReleaseMode = false;
        Scene.Build();
        Engine.Step(dt);
    }

    // After each test: release mode back on, the temp folders gone.
    public static void Cleanup()
    {
        BuildSetting.ReleaseMode = true;
        foreach (string dir in temps)
        {
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
        temps.Clear();
    }
}
