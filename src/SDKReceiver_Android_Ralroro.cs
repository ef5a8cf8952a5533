/*
 * Receives callbacks from the Java SDK as Unity messages, which call these methods by name, so
 * they must not be renamed. Login, logout, pay-result and init-finished events are forwarded to SDKReceiver.
 */
using UnityEngine;

public class SDKReceiver_Android_Ralroro : MonoBehaviour
{
    // C#向Java发来的(原始的方法名，以区分具体SDK前缀，方便统一命名，不会出现前缀不统一导致报错)
    // 登陆的回调
    void U3D_loginCallBack(string paramNoti)
    {
        SDKReceiver.OnLogin(paramNoti);
    }
    void U3D_logOffCallBack()
    {
        // The logout callback carries no parameter, so an empty string is forwarded.
        SDKReceiver.OnLogout(string.Empty);
    }
    // SDK支付的回调
    void U3D_payResultCallBack(string paramNoti)
    {
        SDKReceiver.OnPayResult(paramNoti);
    }
    void U3D_closeWebViewCallBack(string paramNoti)
    {

    }
    void U3D_closePageViewCallBack(string paramNoti)
    {

    }
    // 初始化结束
    void U3D_sdkInit(string param)
    {
        // 初始化结束则意味着热更新结束
        SDKReceiver.OnSDKUpdateApp(string.Empty);
    }
}
