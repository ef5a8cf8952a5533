/*
 * Implements the sender for the Android_Ralroro SDK by forwarding each base-class request to a
 * static method on a Java manager class through Unity's AndroidJavaClass bridge. Each JNI helper
 * opens its own class handle and disposes it, so no state is kept between calls. InitSDK passes
 * the callback GameObject path so the Java side can reply through U3D_ messages such as
 * U3D_sdkInit. Commands and parameter queries are matched by exact, case-sensitive strings.
 */
using UnityEngine;

public class SDKSender_Android_Ralroro : SDKSenderImplInterface {


    private const string SDK_TYPE_NAME = "Android_Ralroro";

    // Java相关定义
    private const string CALLBACK_GAMEOBJECT_NAME = "_ROOT/_MANAGER/_SDK_MANAGER";
    /// <summary>
    /// Fully qualified Java class name; every JNI helper resolves its static methods on this class,
    /// so it must match the class in the Android plugin.
    /// </summary>
    private const string JAVA_SDK_MGR_NAME = "com.obvivo.lmsdk.LMSDKMgr";

    //Jni函数定义
    private static void JNI_initSDK()
    {
        // The using block releases the Java class reference as soon as the static call returns.
        using (AndroidJavaClass jc = new AndroidJavaClass(JAVA_SDK_MGR_NAME))
        {
            jc.CallStatic("initSDK", CALLBACK_GAMEOBJECT_NAME, false);
        }
    }
    // 拉起登录界面
    private static void JNI_showLoginView()
    {
        using (AndroidJavaClass jc = new AndroidJavaClass(JAVA_SDK_MGR_NAME))
        {
            jc.CallStatic("showLogin");
        }
    }
    private static void JNI_exchangeGoods(double paramPrice, string paramBillNo, string paramBillTitle, string paramRoleId, int paramZoneId)
    {
        using (AndroidJavaClass jc = new AndroidJavaClass(JAVA_SDK_MGR_NAME))
        {
            jc.CallStatic("exchangeGoods", paramPrice, paramBillNo, paramBillTitle, paramRoleId, paramZoneId);
        }
    }
    private static string JNI_getUnionId()
    {
        using (AndroidJavaClass jc = new AndroidJavaClass(JAVA_SDK_MGR_NAME))
        {
            // The generic CallStatic converts the Java string result into a C# string.
            return jc.CallStatic<string>("getUnionId");
        }
    }
    private static void JNI_switchFlowView(bool show, string serverId)
    {
        using (AndroidJavaClass jc = new AndroidJavaClass(JAVA_SDK_MGR_NAME))
        {
            if (show)
            {
                // The server id is passed only when showing the floating menu; hiding takes no
                // argument.
                jc.CallStatic("showFlowView", serverId);
            }
            else
            {
                jc.CallStatic("hideFlowView");
            }
        }
    }

    #region 继承SDKSenderIF

    public override string GetSDKType()
    {
        return SDK_TYPE_NAME;
    }
    //执行初始化，如果是异步的SDK，会导致一个资源下载流程
    public override bool InitSDK()
    {
        JNI_initSDK();
        // Always reports success; the actual end of initialization arrives later through the
        // receiver's U3D_sdkInit callback.
        return true;
    }
    public override void ShowLogin()
    {
        JNI_showLoginView();
    }
    public override void ShowPay(double paramPrice, string paramBillNo, string paramBillTitle, string paramRoleId, int paramZoneId)
    {
        JNI_exchangeGoods(paramPrice, paramBillNo, paramBillTitle, paramRoleId, paramZoneId);
    }
    public override string GetSDKParam(string paramType)
    {
        // Only "UnionId" is recognised, and any other type returns an empty string.
        if (paramType.Equals("UnionId"))
        {
            return JNI_getUnionId();
        }

        return string.Empty;
    }
    // 向SDK通过仅自定义命令
    public override void SendSDKCommand(string command, string param)
    {
        // Unknown commands are ignored, and HideFlowView discards the param it is given.
        if (command.Equals("ShowFlowView"))
        {
            JNI_switchFlowView(true, param);
        }
        else if (command.Equals("HideFlowView"))
        {
            JNI_switchFlowView(false, string.Empty);
        }
    }

    #endregion
}
