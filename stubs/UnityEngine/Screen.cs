// Stand-in for Unity's Screen: 1280x720 unless the host sets another size.
namespace UnityEngine
{
    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        internal static int w = 1280, h = 720;
        public static int width { get { return w; } }
        public static int height { get { return h; } }
        public static int sleepTimeout { get; set; }
        internal static void Reset() { w = 1280; h = 720; sleepTimeout = SleepTimeout.SystemSetting; }
    }
}
