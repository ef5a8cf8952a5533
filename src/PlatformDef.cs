/*
 * Platform codes sent with crash reports (0 stays free for an unknown platform).
 */
public static class PlatformDef
{
    public enum PLATFORM
    {
        WIN = 1,
        ANDROID = 2,
        IOS = 3,
    }
}
