// Rules the start-up and events rest on: versions, the patch chain, event dispatch, VFS packages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

public class CoreRulesTests : IDisposable
{
    public void Dispose() { TestEnv.Cleanup(); }

    /// <summary>
    /// Loads a version string and fails the test at once if Load rejects it, so callers can chain
    /// comparisons on the result without checking it.
    /// </summary>
    static VersionData V(string text)
    {
        VersionData vd = new VersionData();
        Assert.True(vd.Load(text));
        return vd;
    }

    [Fact]
    public void VersionsParseOnlyFourNumbersAndCompareInOrder()
    {
        VersionData vd = V("1.2.3.4");
        foreach (string bad in new[] { "1.2.3", "1.2.3.4.5", "1.2.x.4", "1.-2.3.4", "", null })
        {
            Assert.False(vd.Load(bad));
        }
        Assert.Equal("1.2.3.4", vd.ToString());

        Assert.True(V("1.2.3.10").Great(V("1.2.3.9")));
        Assert.True(V("1.3.0.0").Great(V("1.2.9.9")));
        Assert.True(V("1.2.3.4").Equal(V("1.2.3.4")));
        Assert.Equal(-1, V("1.2.3.4").CompareTo(V("1.2.4.0")));
        Assert.False(V("1.2.9.9").BinaryGreat(V("1.2.0.0")));
        Assert.True(V("2.0.0.0").BinaryGreat(V("1.9.9.9")));

        Assert.False(vd.IsMajorVersion());
        VersionData major = vd.Clone();
        major.NormalizeToMajorVersion();
        Assert.Equal("1.2.3.0", major.ToString());
        Assert.True(major.IsMajorVersion());
        major.NormalizeToBinaryVersion();
        Assert.Equal("1.2.0.0", major.ToString());
        Assert.Equal("1.2.3.4", vd.ToString());
    }

    static List<string> Chain(string from, string to, string patches)
    {
        List<string> urls = new List<string>();
        foreach (PatchFileTask task in PatchAssist.GetPatchTasks(V(from), V(to), XmlReadHandle.ReadString(patches)))
        {
            urls.Add(task.url + "=" + task.version);
        }
        return urls;
    }

    const string PatchList = @"<Patches>
  <Patch prev=""1.0.0.0"" next=""1.0.0.1"" url=""m1""/>
  <Patch prev=""1.0.0.1"" next=""1.0.0.2"" url=""m2""/>
  <Patch prev=""1.0.0.0"" next=""1.0.1.0"" url=""M1""/>
  <Patch prev=""1.0.1.0"" next=""1.0.1.1"" url=""m3""/>
  <Patch prev=""1.0.1.1"" next=""1.0.1.2"" url=""m4""/>
  <Patch prev=""bad"" next=""1.0.1.2"" url=""x""/>
</Patches>";

    [Fact]
    public void PatchChainTakesMajorPatchesFirstThenMinorSteps()
    {
        Assert.Equal(new[] { "M1=1.0.1.0", "m3=1.0.1.1", "m4=1.0.1.2" }, Chain("1.0.0.0", "1.0.1.2", PatchList));
        // from a minor version the major patch of its major version applies
        Assert.Equal(new[] { "M1=1.0.1.0" }, Chain("1.0.0.2", "1.0.1.0", PatchList));
        // never past the target
        Assert.Equal(new[] { "m1=1.0.0.1", "m2=1.0.0.2" }, Chain("1.0.0.0", "1.0.0.2", PatchList));
        // no path to the target: no task at all
        Assert.Empty(Chain("1.0.0.0", "1.0.2.0", PatchList));
    }

    [Fact]
    public void EventsReachLiveScopesOnlyAndChangesDuringFireWaitForTheNext()
    {
        EventScope a = Eventer.Create();
        EventScope b = Eventer.Create();
        EventScope late = Eventer.Create();
        List<string> calls = new List<string>();
        // During the first fire, a's handler destroys b and gives late a listener. Neither of them
        // is called in that fire, so only "a1" is recorded.
        a.Listen("CoreRulesTests.E", args => { calls.Add("a" + args[0]); b.Destroy(); late.Listen("CoreRulesTests.E", x => calls.Add("late")); });
        b.Listen("CoreRulesTests.E", args => calls.Add("b" + args[0]));

        Eventer._Fire("CoreRulesTests.E", 1);
        Assert.Equal(new[] { "a1" }, calls);

        calls.Clear();
        a.Destroy();
        Eventer._Fire("CoreRulesTests.E", 2);
        Assert.Equal(new[] { "late" }, calls);
        late.Destroy();
        // Once all three scopes are destroyed, the global table's listener list for this event
        // name is empty.
        Assert.Empty(Eventer.globe.eventTable["CoreRulesTests.E"].events);
    }

    [Fact]
    public void VfsPackagesAreReadByTheirRootFolder()
    {
        string docs = TestEnv.FreshEngine("vfs");
        // the package the build packs from StreamingAssets/LuaScript, as the binary carries it
        File.Copy(Path.Combine(System.AppContext.BaseDirectory, "Resources/BinaryData/LuaScript.bytes"), Path.Combine(docs, "LuaScript.vfs"));

        VFSManager.Ins.LoadAllPackage();
        try
        {
            string boot = File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "StreamingAssets/LuaScript/Boot.lua"));
            Assert.Equal(boot, VFSManager.Ins.ReadText("LuaScript/Boot.lua"));
            Assert.Equal(Encoding.UTF8.GetBytes(boot), VFSManager.Ins.ReadBytes("LuaScript/Boot.lua"));
            // Reads resolve only under the package's root folder. Another root or a bare file name
            // gives an empty string, and a missing file under the right root gives null from
            // ReadBytes.
            Assert.Equal(string.Empty, VFSManager.Ins.ReadText("Other/Boot.lua"));
            Assert.Equal(string.Empty, VFSManager.Ins.ReadText("Boot.lua"));
            Assert.Null(VFSManager.Ins.ReadBytes("LuaScript/Missing.lua"));
        }
        finally
        {
            VFSManager.Ins.UnloadAllPackage();
        }
    }
}
