// Jobs 25-27: crash report, platform SDK, files and data helpers; and the rules they rest on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class PlatformFileJobsTests : IDisposable
{
    public void Dispose() { TestEnv.Cleanup(); }

    // The crash report server: collects the posts made to /crash (query string, url-decoded form).
    sealed class CrashServer : IDisposable
    {
        /// <summary>
        /// Posts are added on the listener's callback thread, so the tests lock this list when they
        /// read it.
        /// </summary>
        public readonly List<Dictionary<string, string>> posts = new List<Dictionary<string, string>>();

        readonly LocalServer server;
        public string url { get { return server.url; } }

        public CrashServer() { server = new LocalServer(OnRequest); }

        void OnRequest(HttpListenerContext ctx)
        {
            Dictionary<string, string> post = new Dictionary<string, string>();
            post["path"] = ctx.Request.Url.AbsolutePath;
            post["query"] = ctx.Request.Url.Query;
            string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            // Each form pair is split at '=' and both halves are URL-decoded. The assertions
            // decode the values once more on top of this.
            foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=');
                post[WebUtility.UrlDecode(kv[0])] = WebUtility.UrlDecode(kv[1]);
            }
            // Any method other than POST is answered 404, yet its request is still added to posts.
            ctx.Response.StatusCode = ctx.Request.HttpMethod == "POST" ? 200 : 404;
            ctx.Response.Close();
            lock (posts) posts.Add(post);
        }

        public void Dispose() { server.Dispose(); }
    }

    // A new process starts with BugReport's static log writer and cache empty.
    static void FreshCrashLog()
    {
        // Reaches BugReport's private static writer and cache by reflection. The open writer is
        // disposed, then the field is nulled and the cache emptied, giving the state of a new
        // process.
        System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
        StreamWriter writer = (StreamWriter)typeof(BugReport).GetField("writer", flags).GetValue(null);
        if (writer != null) writer.Dispose();
        typeof(BugReport).GetField("writer", flags).SetValue(null, null);
        ((StringBuilder)typeof(BugReport).GetField("cache", flags).GetValue(null)).Length = 0;
    }

    // One start of the game: a fresh process's static crash log state, the scene, some frames.
    static void StartGame(string data, string docs)
    {
        // The engine is reset and both paths set before the crash log state is cleared. Release
        // mode and the disabled first-run version check are set before Scene.Build, so the build
        // runs with them.
        Engine.Reset();
        Engine.SetDataPath(data);
        Engine.SetPersistentDataPath(docs);
        FreshCrashLog();
        BuildSetting.ReleaseMode = true;
        BuildSetting.FirstRunCheckVersionUpdate = false;
        Scene.Build();
    }

    static void Frames(int n, Func<bool> until = null)
    {
        // With no condition, it runs exactly n frames. With one, it stops as soon as the condition
        // holds and sleeps 5 ms per frame to give background work such as the crash post time to
        // arrive, giving up after n frames.
        for (int i = 0; i < n && (until == null || !until()); i++)
        {
            Engine.Step(1f / 30);
            if (until != null) Thread.Sleep(5);
        }
    }

    [Fact]
    public void Job25_ErrorsOfOneRunArePostedOnTheNextStartAndTheLogRemoved()
    {
        using (CrashServer server = new CrashServer())
        {
            string data = TestEnv.GameData("j7c-data", "Resources", "StreamingAssets"), docs = TestEnv.TempDir("j7c-docs");
            TestEnv.WriteConfig(data, server.url);
            string log = Path.Combine(docs, "log.log");
            try
            {
                StartGame(data, docs);
                Frames(3);
                // The error reaches log.log during the first run. The plain Debug.Log note is
                // later checked to be absent from the posted content.
                Debug.LogError("first run broke");
                Debug.Log("just a note");
                Frames(2);
                Assert.Contains("Error:first run broke", File.ReadAllText(log));

                StartGame(data, docs);
                Frames(200, () => { lock (server.posts) return server.posts.Count > 0; });
                Assert.Single(server.posts);
                Dictionary<string, string> post = server.posts[0];
                Assert.Equal("/crash", post["path"]);
                Assert.Equal("?platform=" + (int)PlatformDef.PLATFORM.WIN, post["query"]);
                Assert.StartsWith("Time=", WebUtility.UrlDecode(post["version"]));
                Assert.Contains(",Bin=1.0.0.0,", WebUtility.UrlDecode(post["version"]));
                Assert.Contains("deviceModel=" + SystemInfo.deviceModel + ";", WebUtility.UrlDecode(post["deviceinfo"]));
                string content = WebUtility.UrlDecode(post["content"]);
                Assert.Contains("Error:first run broke", content);
                Assert.DoesNotContain("just a note", content);
                // After the post, the old error no longer appears in log.log.
                Assert.DoesNotContain("first run broke", File.ReadAllText(log));
            }
            finally
            {
                // Restores what StartGame changed, so later tests start with the version check on
                // and no open crash log writer.
                BuildSetting.FirstRunCheckVersionUpdate = true;
                Engine.Reset();
                FreshCrashLog();
            }
        }
    }

    [Fact]
    public void CrashLogIsCutToTheConfiguredLengthBeforeItIsEscaped()
    {
        using (CrashServer server = new CrashServer())
        {
            string docs = TestEnv.FreshEngine("j7c-docs");
            FreshCrashLog();
            string url = GlobeVar.bugReportUrl;
            int max = GlobeVar.bugMaxLen;
            GlobeVar.bugReportUrl = server.url + "crash";
            GlobeVar.bugMaxLen = 12;
            // The log's segments are version, device info and content, joined by SegmentSeparator.
            // With bugMaxLen 12, the content "Error:a&b=c%d e+f and more" is cut to its first 12
            // characters, "Error:a&b=c%", and the '&', '=' and '%' arrive intact after escaping.
            File.WriteAllText(Path.Combine(docs, "log.log"), "v1" + BugReport.SegmentSeparator + "dev" + BugReport.SegmentSeparator + "Error:a&b=c%d e+f and more");
            // Adding a BugReport component and running frames is all it takes for the existing log
            // to be posted.
            new GameObject("report").AddComponent<BugReport>();
            Frames(200, () => { lock (server.posts) return server.posts.Count > 0; });
            Assert.Equal("Error:a&b=c%", WebUtility.UrlDecode(server.posts[0]["content"]));
            Assert.Equal("v1", WebUtility.UrlDecode(server.posts[0]["version"]));
            Assert.Equal("dev", WebUtility.UrlDecode(server.posts[0]["deviceinfo"]));
            GlobeVar.bugReportUrl = url;
            GlobeVar.bugMaxLen = max;
            Engine.Reset();
        }
    }

    // Development start: Lua runs Boot.lua from StreamingAssets at once.
    static void StartDevGame()
    {
        TestEnv.FreshEngine("j7c-docs");
        FreshCrashLog();
        TestEnv.BuildDevScene(1f / 30);
        AndroidSdk.Reset();
        // Lua records each of the five SDK events it listens to as "name=value" in the global
        // table got. S is bound to the SDKSender type so that the chunks can call it directly.
        LuaManager.Ins.DoString(@"got = {}
            for _, e in ipairs({ 'SDKBeforeLogin', 'SDKLogin', 'SDKLogout', 'SDKPayResult', 'SDKUpdateApp' }) do
                ListenCSharpEvent(e, function(p) got[#got + 1] = e .. '=' .. tostring(p) end)
            end
            S = luanet.import_type('SDKSender')");
    }

    // Runs Lua as the game's scripts would, lets the SDK answer, returns the events Lua heard.
    static string Lua(string chunk)
    {
        // Two frames let the SDK replies reach Lua as events. The got table is then joined with
        // '|' and emptied, so each call returns only the events raised by its own chunk.
        LuaManager.Ins.DoString(chunk);
        Frames(2);
        return (string)LuaManager.Ins.DoString("local s = table.concat(got, '|') got = {} return s")[0];
    }

    [Fact]
    public void Job26_SdkRequestsReachTheBridgeAndItsRepliesReachLua()
    {
        StartDevGame();
        try
        {
            AndroidSdk.account = "player1";
            SDKSender.SetSenderImpl(new SDKSender_Android_Ralroro());
            // InitSDK returns true and raises SDKUpdateApp with an empty value. The SDK is given
            // _ROOT/_MANAGER/_SDK_MANAGER as the object to reply to.
            Assert.Equal("SDKUpdateApp=", Lua("assert(S.InitSDK() == true)"));
            Assert.Equal("_ROOT/_MANAGER/_SDK_MANAGER", AndroidSdk.callbackObject);
            string login = Lua("S.ShowLogin()");
            // Login raises SDKBeforeLogin first with no argument, then SDKLogin carrying a JSON
            // reply with code 0, the account set above as unionId, and the SDK's token.
            Assert.Equal("SDKBeforeLogin=nil|SDKLogin={\"code\":0,\"unionId\":\"player1\",\"token\":\"" + AndroidSdk.token + "\"}", login);
            Lua("assert(S.GetSDKParam('UnionId') == 'player1') assert(S.GetSDKType() == 'Android_Ralroro') S.ShowUserCenter() S.SendSDKCommand('ShowFlowView', 's7')");
            Assert.True(AndroidSdk.flowViewShown);
            Assert.Equal("s7", AndroidSdk.flowViewServer);
            Lua("S.SendSDKCommand('HideFlowView', 's7')");
            Assert.False(AndroidSdk.flowViewShown);
            // Paying gives SDKPayResult with code 1 and paid false for bill-1. The calls list then
            // shows every bridge method in call order, and ShowUserCenter added none.
            Assert.Equal("SDKPayResult={\"code\":1,\"billNo\":\"bill-1\",\"paid\":false}", Lua("S.ShowPay(6, 'bill-1', 'gems', 'role-9', 3)"));
            Assert.Equal(new[] { "initSDK", "showLogin", "getUnionId", "showFlowView", "hideFlowView", "exchangeGoods" }, AndroidSdk.calls);
        }
        finally
        {
            EndSdkGame();
        }
    }

    /// <summary>
    /// Clears the sender and AndroidSdk's recorded state before the engine reset, so the next test
    /// starts with no implementation set.
    /// </summary>
    static void EndSdkGame()
    {
        SDKSender.SetSenderImpl(null);
        AndroidSdk.Reset();
        Engine.Reset();
    }

    [Fact]
    public void SdkCallsWithoutImplementationOrUnknownNamesReachNothing()
    {
        StartDevGame();
        try
        {
            SDKSender.SetSenderImpl(null);
            // With no implementation set, InitSDK is false, the login state is -1 and the type is
            // empty. None of the calls raises an event or reaches the bridge.
            Assert.Equal("", Lua("assert(S.InitSDK() == false) assert(S.GetLoginState() == -1) assert(S.GetSDKType() == '') S.ShowLogin() S.ShowPay(1, 'b', 't', 'r', 1)"));
            Assert.Empty(AndroidSdk.calls);

            SDKSender.SetSenderImpl(new SDKSender_Android_Ralroro());
            // login before init: the SDK answers nothing, Lua only hears the request go out
            Assert.Equal("SDKBeforeLogin=nil", Lua("S.ShowLogin()"));
            // The lower-case 'unionid' and 'showFlowView' give an empty value and no bridge call,
            // and the login state reads 1. Only showLogin was recorded.
            Assert.Equal("", Lua("assert(S.GetSDKParam('unionid') == '') assert(S.GetLoginState() == 1) S.SendSDKCommand('showFlowView', 'x') S.Logout()"));
            Assert.Equal(new[] { "showLogin" }, AndroidSdk.calls);

            // a logout from the SDK's own screens: its text is dropped, Lua gets an empty string
            Lua("S.InitSDK() S.ShowLogin()");
            // The logout comes from the Java class rather than through SDKSender. The empty Lua
            // chunk only runs the frames that deliver SDKLogout with an empty value.
            new AndroidJavaClass("com.obvivo.lmsdk.LMSDKMgr").CallStatic("logout");
            Assert.Equal("SDKLogout=", Lua(""));
        }
        finally
        {
            EndSdkGame();
        }
    }

    [Fact]
    public void Job27_FilesAreZippedReadReleasedAndLoggedOnDisk()
    {
        string docs = TestEnv.FreshEngine("j7c-docs");
        string a = Path.Combine(docs, "a.xml"), b = Path.Combine(docs, "b.bin");
        // a.xml starts with a UTF-8 byte order mark, so the XML reader must accept one. b.bin is
        // 20000 zero bytes.
        File.WriteAllBytes(a, Encoding.UTF8.GetPreamble());
        File.AppendAllText(a, "<Floor id=\"7\"><Trans P=\"1,2,3\"/><Item><Trans/></Item></Floor>");
        File.WriteAllBytes(b, new byte[20000]);
        string zip = Path.Combine(docs, "out.zip"), root = Path.Combine(docs, "root");
        // The third array names a's entry x/a.xml, while b, given no name, lands at the root as
        // b.bin. Uncompress overwrites the existing "old" file and returns false for a missing
        // archive.
        Assert.True(ZipAssist.Compress(zip, new[] { a, b }, new[] { "x/a.xml" }));
        Directory.CreateDirectory(Path.Combine(root, "x"));
        File.WriteAllText(Path.Combine(root, "x/a.xml"), "old");
        Assert.True(ZipAssist.Uncompress(zip, root));
        Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(Path.Combine(root, "x/a.xml")));
        Assert.Equal(20000, new FileInfo(Path.Combine(root, "b.bin")).Length);
        Assert.False(ZipAssist.Uncompress(Path.Combine(docs, "none.zip"), root));

        System.Security.SecurityElement floor = XmlReadHandle.ReadFile(Path.Combine(root, "x/a.xml"));
        Assert.Equal("7", floor.GetAttribute("id"));
        // An absent attribute reads as an empty string. A missing file, or XML with an unclosed
        // Trans, gives null.
        Assert.Equal("", floor.GetAttribute("name"));
        Assert.NotNull(floor.FindChildByName("Item"));
        Assert.Null(XmlReadHandle.ReadFile(Path.Combine(docs, "none.xml")));
        Assert.Null(XmlReadHandle.ReadString("<Floor><Trans></Floor>"));

        // bundled data released to the documents folder, and read back by name without extension
        string version = Path.Combine(docs, "cfg/Version.xml");
        // The asset name has no extension, while ReadBinaryData reads it back as
        // Config/Version.xml, and both must give the same bytes. A missing asset returns false and
        // writes no file.
        Assert.True(VfsHelper.ReleaseAssetToPersistent(version, "BinaryData/Config/Version"));
        Assert.Equal(VfsHelper.ReadBinaryData("Config/Version.xml").bytes, File.ReadAllBytes(version));
        Assert.False(VfsHelper.ReleaseAssetToPersistent(Path.Combine(docs, "m.xml"), "BinaryData/Missing"));
        Assert.False(File.Exists(Path.Combine(docs, "m.xml")));
        // The C# literal is a\\b\c.txt. After normalising, the directory part comes out as "a/b/",
        // with forward slashes and a trailing slash.
        Assert.Equal("a/b/", VfsHelper.GetFileDir(VfsHelper.NormalizePath("a\\\\b\\c.txt")));
        Assert.Equal("Hi", VfsHelper.BuffToString(VfsHelper.StringToBuff("Hi", 1), 1));

        // the debug log: a fresh file each session; WriteNow drops what Append buffered
        long t0 = DbgTool.Millisecond();
        // "one;" is flushed, then "lost;" is appended and dropped by WriteNow, and "two;" is
        // written. Reopening the same name starts the file over, so only "three;" remains after
        // the second session.
        DbgLogFile.Open("dbg.txt");
        DbgLogFile.Append("one;");
        DbgLogFile.Flush();
        DbgLogFile.Append("lost;");
        DbgLogFile.WriteNow("two;");
        DbgLogFile.Flush();
        DbgLogFile.Close();
        DbgLogFile.Open("dbg.txt");
        DbgLogFile.Append("three;");
        DbgLogFile.Flush();
        DbgLogFile.Close();
        Assert.Equal("three;", File.ReadAllText(Path.Combine(DirDefine.DBGLOG_DIR, "dbg.txt")));
        Thread.Sleep(20);
        // After a 20 ms sleep, the difference is at least 20 × TicksPerMillisecond, which is
        // 200000, so Millisecond counts in ticks.
        Assert.True(DbgTool.Millisecond() - t0 >= 20 * TimeSpan.TicksPerMillisecond);
    }

    [Fact]
    public void Job27_SceneDataIsAppliedIndexedMergedAndAveraged()
    {
        Engine.Reset();
        GameObject floor = new GameObject("Floor");
        Transform body = Add(floor, "Body").transform;
        // The Item element is passed over, and the first Trans sets position 1,2,3 and rotation
        // 0,90,0. The second Trans with S=5,5,5 leaves the scale at 1. A 90° yaw turns forward to
        // +x.
        SerializeHelper.ReadTransform(XmlReadHandle.ReadString("<Floor><Item/><Trans P=\"1,2,3\" R=\"0,90,0\"/><Trans S=\"5,5,5\"/></Floor>"), body);
        Assert.True(body.localPosition == new Vector3(1, 2, 3));
        Assert.True(body.localScale == Vector3.one);
        Assert.True(body.forward == Vector3.right);

        GameObject root = Add(floor, "Root");
        GameObject hand = Add(Add(root, "Arm"), "Hand");
        GameObject other = Add(root, "Hand");
        AttachPointSet points = new AttachPointSet();
        points.Load(floor);
        // With two objects named Hand, Get returns other, the one added directly under Root after
        // Arm's Hand. An unknown name gives null.
        Assert.Same(other, points.Get("Hand"));
        Assert.Same(root, points.Get("Root"));
        Assert.Null(points.Get("Foot"));

        // After Merge and one frame, Floor keeps only Root as a child and Body is gone. The Hand
        // under Arm still exists, as the implicit bool check on the Unity object shows.
        FloorMerge.Merge(floor);
        Frames(1);
        Assert.Equal(1, floor.transform.childCount);
        Assert.Same(root.transform, floor.transform.GetChild(0));
        Assert.True(hand);

        RectPool pool = new RectPool();
        Vector3 avg = Vector3.zero;
        Assert.False(pool.Average(ref avg));
        // 61 values, 0 to 60, are pushed, yet the average is 30.5, the mean of 1..60 (0..60 would
        // give 30). The pool therefore keeps the last 60 values, and an empty pool reports false.
        for (int i = 0; i <= 60; i++) pool.Push(new Vector3(i, 0, 0));
        Assert.True(pool.Average(ref avg));
        Assert.Equal(30.5f, avg.x, 3);

        SystemUtils.SetNeverSleep(true);
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
        SystemUtils.SetNeverSleep(false);
        Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
        // The three characters give 3.
        Assert.Equal(3, SystemUtils.GetStringLength("a\u4e2db"));
    }

    static GameObject Add(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    [Fact]
    public void ZipEntriesOutsideTheRootAreSkipped()
    {
        string dir = TestEnv.TempDir("j7c-zip"), root = Path.Combine(dir, "root"), zip = Path.Combine(dir, "evil.zip");
        using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream zs = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(zip)))
        {
            // "../up.txt", "../root2/sib.txt" and "in/../../up2.txt" would land outside root. Only
            // in/ok.txt and "in/../ok2.txt", which resolves to ok2.txt inside root, are expected
            // to be written, and "in/" is a directory entry. Uncompress still returns true.
            foreach (string name in new[] { "../up.txt", "../root2/sib.txt", "in/../../up2.txt", "in/", "in/ok.txt", "in/../ok2.txt" })
            {
                zs.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry(name));
                zs.Write(new byte[] { 1, 2 }, 0, 2);
            }
        }
        Assert.True(ZipAssist.Uncompress(zip, root));
        Assert.Equal(new[] { "evil.zip", "root" }, Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(n => n));
        Assert.Equal(new[] { "in/ok.txt", "ok2.txt" }, Directory.GetFiles(root, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(root, f)).OrderBy(n => n));
    }

    [Fact]
    public void VectorsParseFromExactlyThreeNumbers()
    {
        Vector3 p = new Vector3(9, 9, 9);
        Assert.True(SerializeHelper.ReadVector3("1,-2.5,0", ref p));
        Assert.True(p == new Vector3(1, -2.5f, 0));
        // A wrong number of parts returns false and leaves p unchanged, while a non-numeric part
        // throws FormatException.
        foreach (string bad in new[] { "", "1,2", "1,2,3,4" })
        {
            Assert.False(SerializeHelper.ReadVector3(bad, ref p));
        }
        Assert.True(p == new Vector3(1, -2.5f, 0));
        Assert.Throws<FormatException>(() => SerializeHelper.ReadVector3("1,x,3", ref p));
    }
}
