/// <summary>
/// Static shared state: binary, local and server versions, CDN and bug-report URLs, and the bug-log
/// length cap.
/// </summary>
public class GlobeVar
{
    public static VersionData binaryVersion = new VersionData();
    public static VersionData localVersion = new VersionData();
    public static VersionData serverVersion = new VersionData();
    public static string cdnUrl = "127.0.0.1";
    public static string bugReportUrl = "127.0.0.1";
    public static int bugMaxLen = 256;
}
