/*
 * Hands the platform SDK's answers to the Lua side as events through LuaFunSet.FireEvent:
 * SDKBeforeLogin, SDKLogin(param), SDKLogout(param), SDKPayResult(param) and SDKUpdateApp(param).
 */
public static class SDKReceiver
{
    public static void BeforeLogin()
    {
        LuaFunSet.FireEvent("SDKBeforeLogin");
    }

    public static void OnLogin(string param)
    {
        LuaFunSet.FireEvent("SDKLogin", new object[] { param });
    }

    public static void OnLogout(string param)
    {
        LuaFunSet.FireEvent("SDKLogout", new object[] { param });
    }

    public static void OnPayResult(string param)
    {
        LuaFunSet.FireEvent("SDKPayResult", new object[] { param });
    }

    public static void OnSDKUpdateApp(string param)
    {
        LuaFunSet.FireEvent("SDKUpdateApp", new object[] { param });
    }
}
