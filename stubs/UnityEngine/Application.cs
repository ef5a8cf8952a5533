// Stand-in for Unity's Application: paths, platform, level changes, URL opening, the log callback.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static string dataPathValue, persistentPathValue;
        internal static LogCallback logCallback;

        // The folder holding Resources/ and StreamingAssets/: the app's base directory unless the host sets it.
        public static string dataPath { get { return dataPathValue ?? AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static string persistentDataPath { get { return persistentPathValue ?? Path.Combine(dataPath, "Documents"); } }
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }

        public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }

        // No scene files: a level change destroys every root not kept by DontDestroyOnLoad (at the end of the frame).
        public static void LoadLevel(string name)
        {
            Engine.RunAtEndOfFrame(Engine.UnloadScene);
        }
        public static AsyncOperation LoadLevelAsync(string name)
        {
            AsyncOperation op = new AsyncOperation();
            Engine.RunNextFrame(() => { Engine.UnloadScene(); op.Finish(); });
            return op;
        }

        // No browser here: the address is printed.
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        internal static void Reset() { dataPathValue = null; persistentPathValue = null; logCallback = null; }
    }
}
