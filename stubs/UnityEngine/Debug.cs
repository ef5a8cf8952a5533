// Stand-in for Unity's Debug: prints each message with its level and feeds the log callback.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// The context object is dropped here, as in each overload that takes one; Unity keeps it
        /// so the editor can link the message to that object.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogException(Exception exception) { Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? ""); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            bool wantTrace = Application.logCallback != null || Engine.HasLogHook;
            Emit(type, text, wantTrace ? new System.Diagnostics.StackTrace(2, false).ToString() : "");
        }

        static void Emit(LogType type, string condition, string stackTrace)
        {
            Console.WriteLine("[" + type + "] " + condition);
            Engine.LogHook(condition, stackTrace, type);
            Application.LogCallback cb = Application.logCallback;
            if (cb != null) cb(condition, stackTrace, type);
        }
    }
}
