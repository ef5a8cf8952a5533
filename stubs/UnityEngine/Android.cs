// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass) and the sign-in/billing SDK behind it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    /// <summary>
    /// No Java object is made here. The class name is kept, and every Call and CallStatic goes by
    /// method name to AndroidSdk, so instance and static calls behave alike. Unity instead reaches
    /// the Java class and object through JNI.
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        protected readonly string javaClass;
        public AndroidJavaObject(string className, params object[] args) { javaClass = className; }
        public void Call(string methodName, params object[] args) { AndroidSdk.Invoke(javaClass, methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return Convert<T>(AndroidSdk.Invoke(javaClass, methodName, args)); }
        public void CallStatic(string methodName, params object[] args) { AndroidSdk.Invoke(javaClass, methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return Convert<T>(AndroidSdk.Invoke(javaClass, methodName, args)); }
        /// <summary>
        /// Does nothing here, whereas Unity's Dispose releases the Java reference.
        /// </summary>
        public void Dispose() { }
        static T Convert<T>(object v) { return v == null ? default(T) : (T)System.Convert.ChangeType(v, typeof(T)); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    // The Java side of the stand-in: the sign-in/billing SDK manager. It answers as the Java plugin does,
    // with UnitySendMessage(callbackObject, method, text), delivered on the next frame.
    public static class AndroidSdk
    {
        // host side: the account that signs in (a guest account of this device unless set) and what the SDK shows
        public static string account;
        public static string callbackObject { get; private set; }
        public static bool initialized { get; private set; }
        public static string unionId { get; private set; }
        public static string token { get; private set; }
        public static bool flowViewShown { get; private set; }
        public static string flowViewServer { get; private set; }
        public static readonly List<string> calls = new List<string>(); // every method called, in order

        // host side: forgets the session between tests.
        public static void Reset()
        {
            account = null; callbackObject = null; initialized = false; unionId = ""; token = "";
            flowViewShown = false; flowViewServer = null; calls.Clear();
        }
        static AndroidSdk() { Reset(); }

        internal static object Invoke(string cls, string method, object[] args)
        {
            calls.Add(method);
            switch (method)
            {
                case "initSDK":
                    callbackObject = Arg(args, 0) as string;
                    initialized = true;
                    Reply("U3D_sdkInit", "");
                    return null;
                case "showLogin":
                    if (!initialized) { Debug.LogWarning("SDK: showLogin before initSDK"); return null; }
                    unionId = account ?? ("guest_" + SystemInfo.deviceUniqueIdentifier.Substring(0, 12));
                    token = Guid.NewGuid().ToString("N");
                    Reply("U3D_loginCallBack", "{\"code\":0,\"unionId\":\"" + unionId + "\",\"token\":\"" + token + "\"}");
                    return null;
                case "getUnionId":
                    return unionId;
                case "showFlowView":
                    flowViewShown = true; flowViewServer = Arg(args, 0) as string;
                    return null;
                case "hideFlowView":
                    flowViewShown = false;
                    return null;
                case "logout":
                    if (unionId.Length == 0) return null;
                    unionId = ""; token = ""; flowViewShown = false;
                    Reply("U3D_logOffCallBack", "");
                    return null;
                case "exchangeGoods":
                    // no store behind the stand-in: a pay request always comes back unpaid
                    Reply("U3D_payResultCallBack", "{\"code\":1,\"billNo\":\"" + Arg(args, 1) + "\",\"paid\":false}");
                    return null;
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: no static method \"" + method + "\" in " + cls);
        }

        static object Arg(object[] args, int i) { return args != null && i < args.Length ? args[i] : null; }

        static void Reply(string method, string text)
        {
            string target = callbackObject;
            Engine.RunNextFrame(() =>
            {
                GameObject go = target == null ? null : GameObject.Find(target);
                if (go == null) { Debug.LogWarning("SendMessage: object " + target + " not found!"); return; }
                go.SendMessage(method, text, SendMessageOptions.RequireReceiver);
            });
        }
    }
}
