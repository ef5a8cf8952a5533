using UnityEngine;
using System.Text;
using System.IO;
using System.Collections;
using System;

public class BugReport : MonoBehaviour
{
    protected struct ReportData
    {
        public string log;
        public string version;
        public string deviceinfo;
        public int platform;
    }

    public const string SegmentSeparator = "^O(>>__<<)O^";
    public const string LineSeparator = "\r\n\r\n";
    public const string SubmitLineSeparator = "\r\n\r\n";

    protected ReportData parseLogStr(string str)
    {
        ReportData data;
        data.platform = 0;
        string[] parts = str.Split(new string[] { SegmentSeparator }, StringSplitOptions.RemoveEmptyEntries);
        data.version = parts.Length > 0 ? parts[0] : string.Empty;
        data.deviceinfo = parts.Length > 1 ? parts[1] : string.Empty;
        data.log = parts.Length > 2 ? parts[2] : string.Empty;
        return data;
    }

    public void Start()
    {
        outFilename = Path.Combine(DirDefine.DOCUMENT_DIR, "log.log");
        if (File.Exists(outFilename))
        {
            string text = File.ReadAllText(outFilename, Encoding.UTF8);
            File.Delete(outFilename);
            StartCoroutine(UploadLogContent(text, GlobeVar.bugReportUrl));
        }
        
        Application.RegisterLogCallback(HandleLog);
    }

    IEnumerator UploadLogContent(string str, string crashReportUrl)
    {
		ReportData post = parseLogStr(str);
      
        if (post.log.Length > GlobeVar.bugMaxLen)
        {
            post.log = post.log.Substring(0, GlobeVar.bugMaxLen);
        }

        post.version = WWW.EscapeURL(post.version);
        post.deviceinfo = WWW.EscapeURL(post.deviceinfo);
        post.log = WWW.EscapeURL(post.log);
        post.platform = 0;
#if UNITY_IPHONE
		post.platform = (int)PlatformDef.PLATFORM.IOS;
#elif UNITY_ANDROID
		post.platform = (int)PlatformDef.PLATFORM.ANDROID;
#else
		post.platform = (int)PlatformDef.PLATFORM.WIN;
#endif
        
        string url = crashReportUrl + "?platform=" + post.platform;
        WWWForm form = new WWWForm();
        form.AddField("version", post.version);
        form.AddField("deviceinfo", post.deviceinfo);
        form.AddField("content", post.log);
        WWW www = new WWW(url, form);
        yield return www;
    }
     
    public static void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Warning || type == LogType.Log)
        {
            return;
        }
        cache.Append(string.Format("{0}:{1}\r\n\r\n", type.ToString(), logString));
    }

    static StringBuilder cache = new StringBuilder();
    static string outFilename = string.Empty;
    static StreamWriter writer = null;
    void Update()
    {
		if (writer == null)
		{
			writer = new StreamWriter(outFilename, true, Encoding.UTF8);
            StringBuilder header = new StringBuilder();

            string ver = string.Format(@"Time={0},Bin={1},Local={2},Svr={3}^O(>>__<<)O^", 
                DateTime.Now.ToString(), GlobeVar.binaryVersion.ToString(), GlobeVar.localVersion.ToString(), GlobeVar.serverVersion.ToString());
            header.Append(ver);
            header.Append("deviceModel=" + SystemInfo.deviceModel + ";");
            header.Append("deviceUniqueIdentifier=" + SystemInfo.deviceUniqueIdentifier + ";");
            header.Append("operatingSystem=" + SystemInfo.operatingSystem + ";");
            header.Append("systemMemorySize=" + SystemInfo.systemMemorySize + ";");
            header.Append("graphicsMemorySize=" + SystemInfo.graphicsMemorySize + ";");
            header.Append("graphicsDeviceName=" + SystemInfo.graphicsDeviceName + ";");
            header.Append(SegmentSeparator);
            writer.Write(header.ToString());
            writer.Flush();
		}

        if (cache.Length == 0)
        {
            return;
        }
        writer.Write(cache.ToString());
        writer.Flush();
        cache.Length = 0;
    }
}
