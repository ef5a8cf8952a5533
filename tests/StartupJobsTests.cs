// Jobs 1-10 (start-up, patching, notices, relogin, Lua, events, resources, virtual files) through the scene,
// with a CDN the test serves on 127.0.0.1 and a data folder whose Config.xml points at it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class StartupJobsTests : IDisposable
{
    /// <summary>
    /// Thirty frames a second; the delay and frame-count checks below work out their numbers from
    /// this step.
    /// </summary>
    const float DT = 1f / 30;

    // A CDN on a free 127.0.0.1 port: path -> bytes; failAt[path] lists the request numbers (1-based) answered 404.
    sealed class Cdn : IDisposable
    {
        /// <summary>
        /// Maps the request path, without its leading slash, to a body; a path not in the map is
        /// answered with 404.
        /// </summary>
        public readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        /// <summary>
        /// For each path, the request numbers (as counted in hits) that get a 404 even though a
        /// body exists.
        /// </summary>
        public readonly Dictionary<string, int[]> failAt = new Dictionary<string, int[]>();
        /// <summary>
        /// Requests seen for each path, changed in OnRequest under lock and read through Hit.
        /// </summary>
        public readonly Dictionary<string, int> hits = new Dictionary<string, int>();

        readonly LocalServer server;
        public string url { get { return server.url; } }

        public Cdn() { server = new LocalServer(OnRequest); }

        void OnRequest(HttpListenerContext ctx)
        {
            // AbsolutePath starts with '/', so it is trimmed to match keys such as "version.xml".
            string path = ctx.Request.Url.AbsolutePath.TrimStart('/');
            byte[] body;
            int n;
            // The count goes up before the answer is chosen, so n is 1-based: the first request
            // for a path sees n = 1.
            lock (hits) { hits[path] = n = Hit(path) + 1; }
            int[] fails;
            // A failing request gets an empty 404 body but still counts, so failAt {1, 3} fails
            // only the first and third requests.
            if (!files.TryGetValue(path, out body) || (failAt.TryGetValue(path, out fails) && fails.Contains(n))) { ctx.Response.StatusCode = 404; body = new byte[0]; }
            ctx.Response.ContentLength64 = body.Length;
            // Errors writing or closing the response are swallowed, and the count already taken
            // stands.
            try { ctx.Response.OutputStream.Write(body, 0, body.Length); ctx.Response.Close(); } catch (Exception) { }
        }

        /// <summary>
        /// A path never requested reads as 0.
        /// </summary>
        public int Hit(string path) { int n; lock (hits) return hits.TryGetValue(path, out n) ? n : 0; }
        public void Dispose() { server.Dispose(); }
    }

    /// <summary>
    /// Restart hands docs to SetPersistentDataPath and data to SetDataPath; each test instance gets
    /// its own pair of folders.
    /// </summary>
    readonly string docs = TestEnv.TempDir("j5-docs"), data = TestEnv.GameData("j5-data", "Resources", "StreamingAssets");
    readonly Cdn cdn = new Cdn();
    readonly List<string> logs = new List<string>();
    /// <summary>
    /// Listeners the tests add go into this scope and are dropped with it in Dispose.
    /// </summary>
    readonly EventScope events = Eventer.Create();
    /// <summary>
    /// Kept so that Dispose can remove the same delegate that was added.
    /// </summary>
    readonly Application.LogCallback onLog;

    public StartupJobsTests()
    {
        // Set before any scene is built so start-up takes the release path; Job8 turns it off, and
        // Job2 and Job7 build a development scene directly.
        BuildSetting.ReleaseMode = true;
        // Config.xml gets the CDN address before Restart points the engine at data.
        TestEnv.WriteConfig(data, cdn.url);
        Restart();
        onLog = (text, stack, type) => { lock (logs) logs.Add(text); };
        Engine.onLog += onLog;
        Server("1.0.0.0");
    }

    public void Dispose()
    {
        Engine.onLog -= onLog;
        Engine.Reset();
        events.Destroy();
        cdn.Dispose();
        TestEnv.Cleanup();
    }

    string Config(string name) { return Path.Combine(data, "Resources", "BinaryData", "Config", name); }
    string Doc(string name) { return Path.Combine(docs, name); }

    // The version file and the patch list: (prev, next) pairs, each patch at <next>.zip.
    void Server(string current, params string[] chain)
    {
        // The version file names the current version, the patch list address and the install
        // address, all under the CDN; Job4 expects cdn.url + "install/" to come from here.
        cdn.files["version.xml"] = Encoding.UTF8.GetBytes(string.Format("<Version current=\"{0}\" win32=\"{1}patches.xml\"><install win32=\"{1}install/\"/></Version>", current, cdn.url));
        StringBuilder sb = new StringBuilder("<Patches>");
        for (int i = 0; i < chain.Length; i += 2) sb.AppendFormat("<Patch prev=\"{0}\" next=\"{1}\" url=\"{2}{1}.zip\"/>", chain[i], chain[i + 1], cdn.url);
        cdn.files["patches.xml"] = Encoding.UTF8.GetBytes(sb.Append("</Patches>").ToString());
    }

    static byte[] Zip(Dictionary<string, byte[]> entries)
    {
        MemoryStream ms = new MemoryStream();
        // leaveOpen true keeps ms usable after the archive is disposed; disposing writes the zip's
        // central directory, so ToArray must come after the using block.
        using (ZipArchive z = new ZipArchive(ms, ZipArchiveMode.Create, true))
            foreach (KeyValuePair<string, byte[]> e in entries) using (Stream s = z.CreateEntry(e.Key).Open()) s.Write(e.Value, 0, e.Value.Length);
        return ms.ToArray();
    }

    // A VFS package in VFSPackage's format.
    static byte[] Vfs(string name, string text)
    {
        byte[] n = Encoding.UTF8.GetBytes(name), b = Encoding.UTF8.GetBytes(text);
        MemoryStream ms = new MemoryStream();
        BinaryWriter w = new BinaryWriter(ms);
        // The layout is file count, name length, name bytes, data offset, data length, then the
        // data; the offset 4 + 4 + name + 8 + 8 points just past the header, e.g. 42 for the
        // 18-byte "LuaScript/Boot.lua".
        w.Write(1); w.Write(n.Length); w.Write(n); w.Write(4L + 4 + n.Length + 16); w.Write((long)b.Length); w.Write(b);
        return ms.ToArray();
    }

    // An asset bundle holding prefabs (name -> root object name) with its index.
    static byte[] Bundle(params string[] assetThenRootName)
    {
        Dictionary<string, byte[]> d = new Dictionary<string, byte[]>();
        StringBuilder index = new StringBuilder("<Index>");
        for (int i = 0; i < assetThenRootName.Length; i += 2)
        {
            // Each pair adds "<asset>.prefab", holding a GameObject whose name the tests read back
            // to tell the bundles apart, e.g. "FromMajor" against "FromMinor".
            d[assetThenRootName[i] + ".prefab"] = Encoding.UTF8.GetBytes("<GameObject name=\"" + assetThenRootName[i + 1] + "\"/>");
            index.Append("<Asset File=\"" + assetThenRootName[i] + "\"/>");
        }
        // index.xml lists every asset in the bundle.
        d["index.xml"] = Encoding.UTF8.GetBytes(index.Append("</Index>").ToString());
        return Zip(d);
    }

    /// <summary>
    /// The development Boot.lua, used as the base of patched scripts and as the expected VFS
    /// content.
    /// </summary>
    string BootText() { return File.ReadAllText(Path.Combine(data, "StreamingAssets", "LuaScript", "Boot.lua")); }
    static object Lua(string expr) { return LuaManager.Ins.DoString("return " + expr)[0]; }
    /// <summary>
    /// True once a Lua state exists and Boot has set the global tickCount; a nil global comes back
    /// as null.
    /// </summary>
    static bool LuaStarted() { return LuaManager.Ins.GetLuaState() != null && Lua("tickCount") != null; }
    /// <summary>
    /// Read under the same lock that the log callback writes under.
    /// </summary>
    bool Logged(string text) { lock (logs) return logs.Any(l => l.Contains(text)); }

    static GameObject Panel() { return GameObject.Find("_ROOT/_UI_ROOT/UIPanelAutoPatch"); }
    static UILabel Label(string name) { return GameObjectHelper.FindChildByName(Panel(), name).GetComponent<UILabel>(); }

    // Steps frames (letting the HTTP threads run) until done, at most maxFrames; texts seen on the patch panel are kept.
    readonly HashSet<string> shown = new HashSet<string>();
    /// <summary>
    /// done is checked before each frame, so a condition already met costs no frame, and once more
    /// after the last frame; Until(() =&gt; false, n) is a plain wait of exactly n frames.
    /// </summary>
    bool Until(Func<bool> done, int maxFrames = 1000)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (done()) return true;
            Engine.Step(DT);
            if (Panel() != null)
                foreach (UILabel l in Panel().GetComponentsInChildren<UILabel>(true)) if (!string.IsNullOrEmpty(l.text)) shown.Add(l.text);
            // The short sleep gives the HTTP work time between frames.
            Thread.Sleep(2);
        }
        return done();
    }

    // A new run of the program on the same folders (the scene not built yet).
    void Restart()
    {
        Engine.Reset();
        Engine.SetDataPath(data);
        Engine.SetPersistentDataPath(docs);
        LuaManager.Ins.Init(); // no Lua state of an earlier run
    }

    // Scene built (release mode unless set), run until Lua is up.
    void StartGame()
    {
        Scene.Build();
        // Allows up to 1000 frames for release start-up, downloads included.
        Assert.True(Until(LuaStarted));
    }

    [Fact]
    public void Job1_ReleaseStartupReleasesBundledFilesRecordsTheVersionThenChecksAndStartsTheGame()
    {
        StartGame();
        // The CDN address from Config.xml is recorded together with the version file's name.
        Assert.Equal(cdn.url + "version.xml", GlobeVar.cdnUrl);
        Assert.Equal("1.0.0.0", GlobeVar.binaryVersion.ToString());
        // A first run copies the bundled LuaScript.bytes byte for byte to LuaScript.vfs.
        Assert.Equal(File.ReadAllBytes(Path.Combine(data, "Resources", "BinaryData", "LuaScript.bytes")), File.ReadAllBytes(Doc("LuaScript.vfs")));
        Assert.Equal("1.0.0.0", File.ReadAllText(Doc("_VERSION.bytes")));
        // The release marker is left only after a failed release, as the rules test further down
        // shows.
        Assert.False(File.Exists(Doc("_RELEASE.bytes")));
        Assert.Equal(1, cdn.Hit("version.xml"));
        // Server and local versions are equal, so the patch list is never fetched.
        Assert.Equal(0, cdn.Hit("patches.xml"));
        Assert.Null(Panel());
        double ticks = (double)Lua("tickCount");
        Until(() => false, 10);
        // Ten waiting frames give at least nine more ticks.
        Assert.True((double)Lua("tickCount") >= ticks + 9);
    }

    [Fact]
    public void Job2_DevelopmentModeStartsAtOnceWithLuaFromStreamingAssets()
    {
        // The appended line tells the streaming copy apart from any released one.
        File.AppendAllText(Path.Combine(data, "StreamingAssets", "LuaScript", "Boot.lua"), "\ndevSource = 'streaming'\n");
        TestEnv.BuildDevScene(DT);
        Assert.Equal("streaming", Lua("devSource"));
        // Nothing is released to the persistent folder, and the CDN is not asked.
        Assert.Empty(Directory.GetFileSystemEntries(docs));
        Assert.Equal(0, cdn.Hit("version.xml"));
    }

    [Fact]
    public void Job3_NewerServerVersionDownloadsEachPatchWithProgressReleasesThemAndStartsTheNewFiles()
    {
        Server("1.0.1.1", "1.0.0.0", "1.0.1.0", "1.0.1.0", "1.0.1.1");
        cdn.files["1.0.1.0.zip"] = Zip(new Dictionary<string, byte[]> {
            { "Patch/1.0.1.0.bytes", Bundle("logic/patched", "FromMajor") }, { "LuaScript.vfs", Vfs("LuaScript/Boot.lua", BootText() + "\npatchLevel = '1.0.1.0'") } });
        cdn.files["1.0.1.1.zip"] = Zip(new Dictionary<string, byte[]> {
            { "Patch/1.0.1.1.bytes", Bundle("logic/patched", "FromMinor") }, { "LuaScript.vfs", Vfs("LuaScript/Boot.lua", BootText() + "\npatchLevel = '1.0.1.1'") } });
        List<long> sizes = new List<long>();
        // The event's second argument is the file size, boxed as long.
        events.Listen("StartDownloadingFile", a => sizes.Add((long)a[1]));
        StartGame();

        // One event for each patch, in chain order, each with the zip's exact size.
        Assert.Equal(new long[] { cdn.files["1.0.1.0.zip"].Length, cdn.files["1.0.1.1.zip"].Length }, sizes);
        // Each step is shown as "prev -> next" along with the file name and a progress label that
        // reaches 100.00%.
        Assert.Contains("1.0.0.0 -> 1.0.1.0", shown);
        Assert.Contains("1.0.1.0 -> 1.0.1.1", shown);
        Assert.Contains("1.0.1.1.zip", shown);
        Assert.Contains("100.00%", shown);
        Assert.Null(Panel());
        Assert.Equal("1.0.1.1", File.ReadAllText(Doc("_VERSION.bytes")));
        Assert.Equal("1.0.1.1", GlobeVar.localVersion.ToString());
        // The downloaded zips are removed from Download after release.
        Assert.Empty(Directory.GetFiles(Doc("Download")));
        Assert.False(File.Exists(Doc("_RELEASE.bytes")));
        Assert.Equal("1.0.1.1", Lua("patchLevel"));
        // Both patches hold logic/patched; the later patch's copy wins, and loading
        // "Logic/Patched" finds it.
        Assert.Equal("FromMinor", ResourceMgr.Load("Logic/Patched").name);
    }

    [Fact]
    public void Job4_DifferentBinaryVersionShowsBothVersionsAndAnInstallButtonThatOpensTheAddress()
    {
        Server("1.1.0.0");
        Scene.Build();
        // The Hint label shows both the server and the local version.
        Assert.True(Until(() => Panel() != null && Label("Hint").text.Contains("1.1.0.0")));
        Assert.Contains("1.0.0.0", Label("Hint").text);
        GameObject button = GameObjectHelper.FindChildByName(Panel(), "OpenInstallURL");
        Assert.True(button.activeInHierarchy);
        UICamera.Click(button);
        // The click opens the install address from version.xml, seen through the log.
        Assert.True(Logged("Application.OpenURL: " + cdn.url + "install/"));
        Until(() => false, 30);
        // On this branch the game never starts and the patch list is never fetched.
        Assert.Null(Lua("tickCount"));
        Assert.Equal(0, cdn.Hit("patches.xml"));
    }

    [Fact]
    public void Job5_BadDataAndFailedReleaseAreNoticedByOnGUI()
    {
        // A two-part bundleVersion is the bad data here.
        File.WriteAllText(Config("Version.xml"), "<Version bundleVersion=\"1.0\"/>");
        Scene.Build();
        Until(() => false, 3);
        // The bad-data message is drawn through GUI with a font set, and the CDN is never asked.
        Assert.Equal("游戏数据异常，请重新安装游戏", GUI.lastLabel);
        Assert.NotNull(GUI.skin.font);
        Assert.Equal(0, cdn.Hit("version.xml"));

        // Restart resets the engine, so the second start is a fresh run on the same folders.
        Restart();
        File.WriteAllText(Config("Version.xml"), "<Version bundleVersion=\"1.0.0.0\"/>");
        Directory.CreateDirectory(Doc("LuaScript.vfs")); // the release can't write the file
        Scene.Build();
        Until(() => false, 3);
        // The failed release shows its own message and leaves the _RELEASE marker behind.
        Assert.Equal("磁盘空间不足，请清理空间后重启游戏", GUI.lastLabel);
        Assert.True(File.Exists(Doc("_RELEASE.bytes")));
        Assert.Equal(0, cdn.Hit("version.xml"));
    }

    [Fact]
    public void Job6_ReloginClearsTheEnvironmentAndRestartsTheGameAndBackToPatchingChecksAgain()
    {
        StartGame();
        int shutdowns = 0;
        events.Listen("GameShutdown", a => shutdowns++);
        // One object under the UI root and one loose in the scene; both are expected to be gone
        // after relogin.
        GameObject logicUi = new GameObject("LogicPanel");
        logicUi.transform.parent = GameObject.Find("_ROOT/_UI_ROOT").transform;
        GameObject level = new GameObject("LevelObject");
        // An async load is left pending from Lua; its callback must not run after the relogin.
        LuaManager.Ins.DoString("luanet.import_type('ResourceMgr').LoadResourceAsync('UIAtlas/HP', function(url) asyncDone = url end)");
        Eventer.Fire("SwitchToRelogin");
        Until(() => false, 3);
        Assert.True(logicUi == null && level == null);
        Assert.Equal(1, shutdowns);
        Assert.Null(Lua("asyncDone"));
        Assert.False(GameObjectHelper.Find("_ROOT/_UI_ROOT/_HANDLE_MASK_PANEL", true).activeSelf);
        // Boot.lua has loaded once at start and again for the relogin restart.
        Assert.Equal(2, logs.Count(l => l == "Boot.lua loaded"));

        // Going back to patching shuts the game down once more, repeats the version check and
        // loads Boot a third time.
        Eventer.Fire("SwitchToAutoPatchProcedure");
        Assert.True(Until(() => logs.Count(l => l == "Boot.lua loaded") == 3));
        Assert.Equal(2, shutdowns);
        Assert.Equal(2, cdn.Hit("version.xml"));
        Assert.Null(Panel());
    }

    class Mover : MonoBehaviour { void Update() { transform.position += new Vector3(1, 0, 0); } }

    [Fact]
    public void Job7_LuaTicksAtTheFixedStepAndGetsEventsAndPositionsAndGivesRates()
    {
        TestEnv.BuildDevScene(DT);
        double start = (double)Lua("tickCount");
        // One tick per fixed step: ten steps give ten ticks.
        for (int i = 0; i < 10; i++) Engine.Step(DT);
        Assert.Equal(start + 10, (double)Lua("tickCount"));

        GameObject born = new GameObject("born");
        born.AddComponent<BornEvent>().actorId = 7;
        DelayFireEvent later = born.AddComponent<DelayFireEvent>();
        later.eventName = "Later";
        later.time = 0.5f;
        // One frame delivers BornCallback, with the actor id as a Lua number.
        Engine.Step(DT);
        Assert.Equal("BornCallback", Lua("lastEvent.name"));
        Assert.Equal(7.0, Lua("lastEvent.args[1]"));
        // 0.5 s at 1/30 s is 15 frames; after 1 + 13 = 14 frames the delayed event has not fired,
        // and after 17 it has fired once.
        Until(() => false, 13);
        Assert.Null(Lua("eventCounts.Later"));
        Until(() => false, 3);
        Assert.Equal(1.0, Lua("eventCounts.Later"));

        ActorManager.Ins.EnterBattle();
        // The actor starts at x = 2, inside a battle.
        int id = ActorManager.Ins.AddActor("Logic/LootRoot", 1, 2, 0, 3, 1, 1, 0.5f, 8, 120, 1, 1, false, false, 1, 1, 0, 0, 0, 50, 2);
        Mover mover = ActorManager.Ins.GetActor(id).AddComponent<Mover>();
        // Mover shifts it 1 along x each frame; stopping it and waiting ten frames lets Lua's copy
        // catch up with where it rests.
        Until(() => false, 10);
        mover.enabled = false;
        Until(() => false, 10);
        Assert.Equal((double)ActorManager.Ins.GetActor(id).transform.position.x, (double)Lua("actorPositions[" + id + "].x"), 3);
        Assert.True((double)Lua("actorPositions[" + id + "].x") > 2);
        ActorManager.Ins.LeaveBattle();

        LuaManager.Ins.DoString("actorHpRates[5] = 0.25 actorShieldRates[5] = 0.5");
        Assert.Equal(0.25, LuaFunSet.GetActorHpRate(5));
        Assert.Equal(0.5, LuaFunSet.GetActorShieldRate(5));
        // Actor 6 has no entry, so its rate falls back to 1.
        Assert.Equal(1.0, LuaFunSet.GetActorHpRate(6));
    }

    class Listener : MonoBehaviourX
    {
        public readonly List<object[]> got = new List<object[]>();
        /// <summary>
        /// Subscribes in Awake through the component's scope, so the listening lasts as long as
        /// that scope.
        /// </summary>
        void Awake() { scope.Listen("Ping", a => got.Add(a)); }
    }

    [Fact]
    public void Job8_ListenersOfLiveScopesGetTheArgumentsAndADestroyedScopesDoNot()
    {
        BuildSetting.ReleaseMode = false;
        Scene.Build();
        Listener a = new GameObject("a").AddComponent<Listener>(), b = new GameObject("b").AddComponent<Listener>();
        // _Fire passes its arguments through as given, and both listeners receive them.
        Eventer._Fire("Ping", 1, "two");
        Assert.Equal(new object[] { 1, "two" }, a.got[0]);
        Assert.Single(b.got);
        UnityEngine.Object.Destroy(b.gameObject);
        Eventer.Fire("Ping");
        // Destroy takes effect at the end of the frame, so b still hears the second Ping.
        Assert.Equal(2, b.got.Count); // destroyed at the end of the frame
        Engine.Step(DT);
        Eventer.Fire("Ping");
        Assert.Equal(3, a.got.Count);
        // After the step, b is gone together with its scope and hears nothing more.
        Assert.Equal(2, b.got.Count);
    }

    [Fact]
    public void Job9_PatchBundlesInVersionOrderWinOverResourcesAndAsyncLoadsCallLua()
    {
        Directory.CreateDirectory(Doc("Patch"));
        File.WriteAllBytes(Doc("Patch/1.0.0.2.bytes"), Bundle("logic/shared", "From2", "logic/only2", "Only2"));
        File.WriteAllBytes(Doc("Patch/1.0.0.10.bytes"), Bundle("logic/shared", "From10"));
        StartGame();
        Assert.Equal("From10", ResourceMgr.Load("Logic/Shared").name);
        // An asset found only in the older bundle is still served from it.
        Assert.Equal("Only2", ResourceMgr.Load("Logic/Only2").name);
        // UIAtlas/HP is in neither bundle, so it comes from Resources.
        UnityEngine.Object hp = ResourceMgr.Load("UIAtlas/HP");
        Assert.Equal("HP", hp.name);
        // Loads are cached and return the same object each time until CleanMemory.
        Assert.Same(ResourceMgr.Load("Logic/Shared"), ResourceMgr.Load("Logic/Shared"));
        GameObject copy = (GameObject)Lua("luanet.import_type('ResourceMgr').Ins:Instantiate('Logic/Only2')");
        Assert.Equal("Only2(Clone)", copy.name);
        // Instantiate gives null for UIAtlas/HP.
        Assert.Null(ResourceMgr.Ins.Instantiate("UIAtlas/HP"));
        ResourceMgr.CleanMemory(1);
        // After CleanMemory(1) the cache is emptied, so a new object is loaded.
        Assert.NotSame(hp, ResourceMgr.Load("UIAtlas/HP"));

        LuaManager.Ins.DoString(@"local RM = luanet.import_type('ResourceMgr')
            RM.LoadResourceAsync('UIAtlas/HP', function(url) resDone = url end)
            RM.LoadLevelAsync('Empty', function(op) levelDone = op.isDone end)");
        Assert.True(Until(() => Lua("resDone") != null && Lua("levelDone") != null, 5));
        Assert.Equal("UIAtlas/HP", Lua("resDone"));
        Assert.Equal(true, Lua("levelDone"));
        // The level load has removed the copy made from Lua.
        Assert.True(copy == null);
    }

    [Fact]
    public void Job10_VirtualFilesAreReadFromTheLoadedPackageByRootFolder()
    {
        StartGame();
        Assert.Equal(BootText(), VFSManager.Ins.ReadText("LuaScript/Boot.lua"));
        Assert.Equal(File.ReadAllBytes(Path.Combine(data, "StreamingAssets", "LuaScript", "Boot.lua")), VFSManager.Ins.ReadBytes("LuaScript/Boot.lua"));
        // Only paths under the package's LuaScript root folder are found; another folder, or no
        // folder at all, gives "".
        Assert.Equal("", VFSManager.Ins.ReadText("Other/Boot.lua"));
        Assert.Equal("", VFSManager.Ins.ReadText("Boot.lua"));
        // For a missing file ReadBytes gives null, where ReadText gives "".
        Assert.Null(VFSManager.Ins.ReadBytes("LuaScript/None.lua"));
    }

    // Rules the start-up rests on.

    [Fact]
    public void BundledFilesAreReleasedOnAFirstRunANewerBinaryOrAfterAFailedReleaseOnly()
    {
        string vfs = Doc("LuaScript.vfs"), record = Doc("_VERSION.bytes");
        // InitConfig reads the bundled Version.xml; 0 is the normal result.
        Assert.Equal(0, VfsHelper.InitConfig());
        // A folder where the VFS file should go makes the release fail.
        Directory.CreateDirectory(vfs);
        Assert.Equal(VersionInitErrorCode.SPACE_NOT_ENOUGH, VfsHelper.InitVersion());
        Assert.True(File.Exists(Doc("_RELEASE.bytes")));
        Directory.Delete(vfs);
        File.WriteAllText(record, "1.0.3.2");
        Assert.Equal(0, VfsHelper.InitVersion()); // the failed release runs again
        Assert.True(File.Exists(vfs) && !File.Exists(Doc("_RELEASE.bytes")));
        Assert.Equal("1.0.0.0", File.ReadAllText(record));

        File.WriteAllText(vfs, "kept");
        File.WriteAllText(record, "1.0.3.2");
        Assert.Equal(0, VfsHelper.InitVersion()); // same binary, patched: nothing released
        Assert.Equal("kept", File.ReadAllText(vfs));
        Assert.Equal("1.0.3.2", GlobeVar.localVersion.ToString());

        File.WriteAllText(record, "0.9.5.1");
        // A record from an older binary gets the files released again and sets the local version
        // to 1.0.0.0.
        Assert.Equal(0, VfsHelper.InitVersion()); // an older binary's files
        Assert.NotEqual("kept", File.ReadAllText(vfs));
        Assert.Equal("1.0.0.0", GlobeVar.localVersion.ToString());
    }

    // One start per case on the same folders: the files released, the local record at 1.0.0.5 (binary 1.0).
    [Fact]
    public void TheVersionCheckTakesTheGameOrPatchOrInstallBranchByTheServerVersion()
    {
        // The VFS is put in place by hand, so no start in this test releases anything and the
        // record stays at 1.0.0.5.
        File.Copy(Path.Combine(data, "Resources", "BinaryData", "LuaScript.bytes"), Doc("LuaScript.vfs"));
        Action<string, Func<bool>> check = (current, done) =>
        {
            Restart();
            File.WriteAllText(Doc("_VERSION.bytes"), "1.0.0.5");
            Server(current, "1.0.0.5", "1.0.0.6");
            Scene.Build();
            Assert.True(Until(done), current);
        };
        // A server behind the local version logs an error and lets the game start.
        check("1.0.0.3", LuaStarted); // older than local: the game starts unpatched
        Assert.True(Logged("AutoPatch Error: local=1.0.0.5, server=1.0.0.3"));
        check("1.0.0.7", () => shown.Contains("服务器版本文件无效,无法进行版本更新\n本地版本1.0.0.5, 服务器版本1.0.0.7"));
        // A version that can't be parsed gets its own message.
        check("bad", () => shown.Contains("更新服务器版本文件非法"));
        check("0.9.0.0", () => shown.Contains("与服务器版本不一致，请安装新版本\n本地版本1.0.0.0, 服务器版本0.9.0.0"));
        Assert.Equal(0, cdn.Hit("1.0.0.6.zip"));
        // Across the four starts, the patch list is fetched once.
        Assert.Equal(1, cdn.Hit("patches.xml"));
        // No case changes the record.
        Assert.Equal("1.0.0.5", File.ReadAllText(Doc("_VERSION.bytes")));
    }

    [Fact]
    public void FailedDownloadsAreShownAndRetriedAndAFailedWriteStopsUntilTheNextStart()
    {
        Server("1.0.0.1", "1.0.0.0", "1.0.0.1");
        // The entry's single byte is read back at the end as the text "x".
        cdn.files["1.0.0.1.zip"] = Zip(new Dictionary<string, byte[]> { { "Patch/1.0.0.1.bytes", new byte[] { 120 } } });
        // The first request for each of these files fails and has to be retried.
        cdn.failAt["version.xml"] = cdn.failAt["patches.xml"] = new[] { 1 };
        cdn.failAt["1.0.0.1.zip"] = new[] { 1, 3 }; // the size asked, then the download
        List<long> sizes = new List<long>();
        events.Listen("StartDownloadingFile", a => sizes.Add((long)a[1]));
        // A folder where the zip should go makes the write fail after the download.
        Directory.CreateDirectory(Doc("Download/1.0.0.1.zip")); // the zip can't be written
        Scene.Build();
        // The write-failure message ends the attempt; 1500 frames leave room for the retries
        // before it.
        Assert.True(Until(() => shown.Contains("写入更新文件失败，请清理空间后重启游戏!"), 1500));
        // The connecting and updating messages were shown along the way.
        Assert.Contains("正在连接服务器..", shown);
        Assert.Contains("请稍等，正在更新...", shown);
        long size = cdn.files["1.0.0.1.zip"].Length;
        // The first event reports size 0, then two download starts report the real size.
        Assert.Equal(new long[] { 0, size, size }, sizes);
        // Five requests for the zip in all, of which the first and third got a 404.
        Assert.Equal(5, cdn.Hit("1.0.0.1.zip"));
        Assert.Equal("1.0.0.0", File.ReadAllText(Doc("_VERSION.bytes")));
        Until(() => false, 30);
        // After the write failure the game stays stopped.
        Assert.Null(Lua("tickCount"));

        Restart();
        // The hit counts carry over, so the 404s set for requests 1 and 3 don't come back on this
        // start.
        Directory.Delete(Doc("Download/1.0.0.1.zip"));
        StartGame();
        Assert.Equal("x", File.ReadAllText(Doc("Patch/1.0.0.1.bytes")));
        // The patch is released, and the record moves to 1.0.0.1.
        Assert.Equal("1.0.0.1", File.ReadAllText(Doc("_VERSION.bytes")));
    }
}
