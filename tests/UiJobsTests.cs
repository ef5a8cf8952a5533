// Jobs 11-12: UI built from Lua and UI input reaching Lua; and the rules they rest on.
using System;
using System.IO;
using LuaInterface;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit builds a new instance for each test and calls Dispose after it, so each test calls Build
/// itself and Cleanup then deletes the temp folders that Build made.
/// </summary>
public class UiJobsTests : IDisposable
{
    /// <summary>
    /// One frame's time, passed to every Engine.Step in these tests.
    /// </summary>
    const float DT = 1f / 30;
    /// <summary>
    /// Set by Build; null until a test calls it.
    /// </summary>
    LuaState lua;
    GameObject panel;

    // A fresh scene (the game's Resources plus an atlas prefab holding a sprite), a panel under
    // the UI root, and a Lua state that has imported UIHelper and holds `panel`.
    void Build()
    {
        Engine.Reset();
        // A temp copy of the test output's Resources, so the prefab written next goes into a
        // throwaway folder.
        string data = TestEnv.GameData("j7a", "Resources");
        // Puts an atlas prefab named Icons beside the copied data, so the first test's
        // AddSprite(panel, 'Icons', 'gem', ...) has an atlas to load.
        File.WriteAllText(Path.Combine(data, "Resources/UILayout/UIAtlas/Icons.prefab"), "<GameObject name=\"Icons\" layer=\"8\"><UISprite/></GameObject>");
        Engine.SetDataPath(data);
        // The documents folder sits inside the temp data folder, so Cleanup deletes it with the
        // data.
        Engine.SetPersistentDataPath(Path.Combine(data, "Docs"));
        Scene.Build();
        // The scene is built and one frame is run before _ROOT/_UI_ROOT is looked up below.
        Engine.Step(DT);
        panel = new GameObject("Panel");
        panel.layer = Scene.UI_LAYER;
        // Parenting keeps the world transform, so the local scale and position are reset after it.
        panel.transform.parent = GameObject.Find("_ROOT/_UI_ROOT").transform;
        panel.transform.localScale = Vector3.one;
        panel.transform.localPosition = Vector3.zero;
        // The first test expects depths 6, 7, 8 and 9 for the four widgets it adds in order,
        // counting up from this panel's 5.
        panel.AddComponent<UIPanel>().depth = 5;
        // A LuaState of its own, apart from the game's LuaManager; UIHelper is imported so scripts
        // can call its static methods.
        lua = new LuaState();
        Lua("UIHelper = luanet.import_type('UIHelper')");
        Set("panel", panel);
    }

    public void Dispose() { TestEnv.Cleanup(); }

    object Lua(string code) { return lua.DoString(code, "ui"); }
    /// <summary>
    /// Runs a chunk that returns a setter function and calls that function with the value. This is
    /// how a C# object reaches a Lua global.
    /// </summary>
    void Set(string global, object value) { ((LuaFunction)lua.DoString("return function(v) " + global + " = v end", "ui")[0]).Call(value); }
    /// <summary>
    /// Returns the first value of `return global`. Lua numbers come back as double, so counts are
    /// compared with 1.0 and 0.0.
    /// </summary>
    object Get(string global) { return lua.DoString("return " + global, "ui")[0]; }

    // A button: a widget with a collider of its size at pixel (x, y) of the panel.
    GameObject Button(float x, float y)
    {
        UIWidget w = NGUITools.AddWidget<UIWidget>(panel);
        w.SetDimensions(100, 40);
        w.transform.localPosition = new Vector3(x, y, 0);
        // The collider matches the 100x40 widget, so a touch anywhere on the button hits it.
        w.gameObject.AddComponent<BoxCollider>().size = new Vector3(100, 40, 1);
        return w.gameObject;
    }

    static void Touch(TouchPhase phase, float x, float y)
    {
        // Offsets are measured from the screen centre (640, 360). For example, (210, -95) becomes
        // pixel (850, 265). One frame is run so the UI camera sees the touch.
        Engine.SetTouches(new Touch(1, new Vector2(640 + x, 360 + y), phase));
        Engine.Step(DT);
    }

    static void Mouse(bool down, float x, float y)
    {
        Engine.SetMouse(new Vector3(640 + x, 360 + y, 0), down);
        Engine.Step(DT);
    }

    [Fact]
    public void LuaBuildsLabelsSpritesTexturesAndPrefabsUnderPanelsAndWidgets()
    {
        Build();
        Lua(@"
lbl = UIHelper.AddLabel(panel, 0, 'Hello world', 10, -20, 0, 0, 20, 1, 0, 0, 2, 0, 1, 3, 1)
sub = UIHelper.AddLabel(lbl.gameObject, 1, 'ab', 0, 0, 40, 0, 16)
spr = UIHelper.AddSprite(panel, 'Icons', 'gem', 30, -40, 64, 32, 1, 2, 1, 3, 0.5)
tex = UIHelper.AddTexture(spr.gameObject, 'UIImage/Icon/UI_Wenhao', 4, -4, 16, 16)
pre = UIHelper.AddPrefab(panel, 'UILayout/UIAtlas/CommonTexture', 20, -30, 51, 40, 1)
size = UIHelper.GetTextPrintedSize('abcd', 9999, 9999, 30)
UIHelper.Right(panel, lbl, -50)
UIHelper.Center(panel, spr, -100)");
        // The expected values below show how the builders lay widgets out.
        UILabel lbl = (UILabel)Get("lbl"), sub = (UILabel)Get("sub");
        Assert.Same(panel.transform, lbl.transform.parent);
        Assert.Equal(new Vector2(110, 20), lbl.localSize); // shrunk to the text
        Assert.Equal(UIWidget.Pivot.TopLeft, lbl.pivot);
        Assert.Equal(NGUIText.Alignment.Left, lbl.alignment);
        Assert.Equal(UILabel.Overflow.ClampContent, lbl.overflowMethod);
        Assert.Equal(new Color(1, 0, 0), lbl.color);
        Assert.Equal(6, lbl.depth);
        Assert.Equal("Content", lbl.trueTypeFont.name);
        // Right puts x at the parent's half width minus the widget's width and y at half height
        // plus the offset: 640 - 110 and 360 - 50.
        Assert.Equal(new Vector3(-110 + 640, -50 + 360, 0), lbl.transform.localPosition); // moved by Right
        // under a widget: its size and depth are the parent's
        Assert.Same(lbl.transform, sub.transform.parent);
        Assert.Equal("Title", sub.trueTypeFont.name);
        Assert.Equal(new Vector2(16, 16), sub.localSize);
        Assert.Equal(7, sub.depth);
        // A widget's children are offset from its top-left corner: -55 and +10 are minus and plus
        // half of lbl's 110 by 20.
        Assert.Equal(new Vector3(-55, 10, 0), sub.transform.localPosition);

        UISprite spr = (UISprite)Get("spr");
        Assert.Equal("gem", spr.spriteName);
        Assert.Equal(UIBasicSprite.Type.Sliced, spr.type);
        Assert.Equal(8, spr.depth);
        Assert.Equal(0.5f, spr.alpha);
        Assert.Equal(Scene.UI_LAYER, spr.gameObject.layer);
        // Center puts x at minus half the widget's width (64 gives -32) and y at the parent's half
        // height plus the offset.
        Assert.Equal(new Vector3(-32, -100 + 360, 0), spr.transform.localPosition); // moved by Center
        UITexture tex = (UITexture)Get("tex");
        Assert.Same(spr.transform, tex.transform.parent);
        Assert.Equal("UI_Wenhao", tex.mainTexture.name);
        Assert.Equal(new Vector2(16, 16), tex.localSize);
        Assert.Equal(9, tex.depth);
        // Measured from spr's top-left corner, which is half of its 64 by 32: -32 and +16.
        Assert.Equal(new Vector3(4 - 32, -4 + 16, 0), tex.transform.localPosition);
        GameObject pre = (GameObject)Get("pre");
        // Measured from the panel's top-left corner (-640, 360); 25 and 20 are the integer halves
        // of the 51 by 40 size passed.
        Assert.Equal(new Vector3(20 + 25 - 640, -30 - 20 + 360, 0), pre.transform.localPosition);
        Assert.Equal(new Vector2(60, 30), (Vector2)Get("size"));
    }

    [Fact]
    public void ClickOnAButtonCallsTheBoundLuaFunction()
    {
        Build();
        Set("btn", Button(200, -100));
        Lua("clicks = 0; UIHelper.BindClickEvent(btn, function() clicks = clicks + 1 end)");
        Touch(TouchPhase.Began, 210, -95);
        Touch(TouchPhase.Ended, 210, -95);
        Assert.Equal(1.0, Get("clicks"));
        // a press that ends off the button is no click
        Touch(TouchPhase.Began, 210, -95);
        // The release lands at pixel (340, 560), well off the button at (850, 265), so the press
        // is not counted as a click.
        Touch(TouchPhase.Ended, -300, 200);
        Assert.Equal(1.0, Get("clicks"));
    }

    [Fact]
    public void SplitRichTextKeepsBraceGroupsWhole()
    {
        Build();
        Lua(@"t = {}; UIHelper.SplitRichText('a{b}c{12}{}', t); s = table.concat(t, '|')
e = {'keep'}; UIHelper.SplitRichText('', e); kept = e[1]
u = {}; UIHelper.SplitRichText('a{b', u); open = table.concat(u, '|')");
        Assert.Equal("a|{b}|c|{12}|{}", Get("s"));
        // An empty string adds nothing, so the table's existing entry is left as it was.
        Assert.Equal("keep", Get("kept"));
        Assert.Equal("a|{b", Get("open")); // an unclosed brace takes the rest
    }

    [Fact]
    public void RightAndCenterPlaceFromTheParentsSizeAndTop()
    {
        Build();
        UIWidget box = NGUITools.AddWidget<UIWidget>(panel);
        box.SetDimensions(400, 300);
        GameObject plain = new GameObject("plain");
        UIWidget w = NGUITools.AddWidget<UIWidget>(box.gameObject);
        w.SetDimensions(100, 60);
        Set("box", box.gameObject);
        Set("plain", plain);
        Set("w", w);
        // Each call runs a Lua line and then reads w's local position. w always stays a child of
        // box, whichever reference object is passed.
        Func<string, Vector3> at = code => { Lua(code); return w.transform.localPosition; };
        // Sized from the panel's 1280 by 720: 640 - 100 and 360 - 10.
        Assert.Equal(new Vector3(540, 350, 0), at("UIHelper.Right(panel, w, -10)"));
        // Sized from box's 400 by 300: 200 - 100 and 150 - 10.
        Assert.Equal(new Vector3(100, 140, 0), at("UIHelper.Right(box, w, -10)"));
        Assert.Equal(new Vector3(-100, -10, 0), at("UIHelper.Right(plain, w, -10)")); // no size: the origin
        Assert.Equal(new Vector3(-50, 140, 0), at("UIHelper.Center(box, w, -10)"));
        // given the object: centred on x, its top at the parent's top plus y
        Assert.Equal(new Vector3(0, 110, 0), at("UIHelper.Center(box, w.gameObject, -10)"));
        Assert.Equal(new Vector3(0, 110, 0), at("UIHelper.Center(box, plain, 50)")); // no widget: nothing moves
        // the adders refuse a parent without the component named
        Lua("a = UIHelper.AddLabel(plain, 0, 'x', 0, 0, 0, 0, 20, 0, 0, 0, 0, 0, 1); b = UIHelper.AddTexture(plain, 'x')");
        Assert.Null(Get("a"));
        Assert.Null(Get("b"));
        // Neither failed call leaves a child under plain.
        Assert.Equal(0, plain.transform.childCount);
    }

    [Fact]
    public void ClearAllLogicUIKeepsOnlyUnderscoreCapitalsObjects()
    {
        Build();
        Transform uiRoot = panel.transform.parent;
        foreach (string name in new[] { "_HUD", "_Hud", "_A", "HUD" })
            new GameObject(name).transform.parent = uiRoot;
        Lua("UIHelper.ClearAllLogicUI()");
        // The names are read only after a frame has run.
        Engine.Step(DT);
        string names = "";
        for (int i = 0; i < uiRoot.childCount; i++) names += uiRoot.GetChild(i).name + " ";
        // Panel, "_Hud", "_A" and "HUD" are expected to be gone; the order is the root's child
        // order.
        Assert.Equal("_UI_CAMERA _HANDLE_MASK_PANEL _BLOOD_MANAGER _NUM_UP_MANAGER _OBJECT_TWEEN_MANAGER _POINTER_MANAGER _UI_AUDIO_CENTER _HUD ", names);
    }

    [Fact]
    public void ListenerBindsPassPressWorldPointAndDragDeltaAndReplaceEarlierOnes()
    {
        Build();
        Set("btn", Button(200, -100));
        Lua(@"log = ''
local function add(s) log = log .. s .. ';' end
UIHelper.BindPressEvent(btn, function(down, p) add(tostring(down) .. string.format(' %.4f %.4f', p.x, p.y)) end)
UIHelper.BindDragEvent(btn, function(d) add('drag ' .. d.x .. ' ' .. d.y) end)
UIHelper.BindClickEvent(btn, function() add('first') end)
UIHelper.BindClickEvent(btn, function() add('click') end)");
        // The press reports at screen (850, 265) and the move gives a drag delta of (20, 5).
        Touch(TouchPhase.Began, 210, -95);
        Touch(TouchPhase.Moved, 230, -90);
        Touch(TouchPhase.Ended, 230, -90);
        Mouse(true, 210, -95);
        Mouse(false, 210, -95);
        // world point of the touch or mouse through the UI camera: 360 pixels a unit
        Assert.Equal(string.Format("true {0:F4} {1:F4};drag 20 5;false {2:F4} {3:F4};click;true {0:F4} {1:F4};false {0:F4} {1:F4};click;", 850 / 360f - 640 / 360f, 265 / 360f - 1, 870 / 360f - 640 / 360f, 270 / 360f - 1),
            Get("log"));
    }

    [Fact]
    public void TriggerBindsSplitPressFromReleaseAndDragOverFromOut()
    {
        Build();
        Set("btn", Button(0, 0));
        Lua(@"log = ''
local function add(s) return function() log = log .. s .. ';' end end
UIHelper.BindTouchEvent(btn, function(x, y) log = log .. string.format('touch %.3f %.3f;', x, y) end, add('release'))
UIHelper.BindDragEvent(btn, add('over'), add('out'))
UIHelper.BindTapEvent(btn, add('first'))
UIHelper.BindTapEvent(btn, add('tap'))");
        // (-36, 18) is reported as -36 / 360 and 18 / 360, the -0.100 and 0.050 in the expected
        // log.
        Touch(TouchPhase.Began, -36, 18);
        // Moving to x 300 leaves the 100-wide button, which logs 'out'. Coming back to 14 logs
        // 'over'.
        Touch(TouchPhase.Moved, 300, 18);
        Touch(TouchPhase.Moved, 14, 18);
        Touch(TouchPhase.Ended, 14, 18); // dragged too far for a tap
        Touch(TouchPhase.Began, 0, 0);
        Touch(TouchPhase.Ended, 0, 0);
        Mouse(true, -36, 18);
        Mouse(false, -36, 18);
        Assert.Equal("touch -0.100 0.050;out;over;release;touch 0.000 0.000;release;tap;touch -0.100 0.050;release;tap;", Get("log"));
        // Binding twice leaves one UIEventTrigger; the log shows that the later tap callback
        // replaced the first.
        Assert.Single(((GameObject)Get("btn")).GetComponents<UIEventTrigger>());
    }

    [Fact]
    public void ToggleChangesAndFinishedTweensCallLua()
    {
        Build();
        GameObject btn = Button(0, 0);
        btn.AddComponent<UIToggle>();
        TweenAlpha tween = btn.AddComponent<TweenAlpha>();
        tween.duration = 0.1f;
        tween.to = 0f;
        Set("btn", btn);
        Set("tw", tween);
        Set("panel", panel);
        Lua(@"log = ''
local function add(s) return function(v) log = log .. s .. (v == nil and '' or tostring(v)) .. ';' end end
UIHelper.BindToggleChangeEvent(btn, add('on '))
UIHelper.BindToggleChangeEvent(panel, add('none '))
UIHelper.BindTweenCallback(tw, add('first'))
UIHelper.BindTweenCallback(tw, add('done'))");
        // Four frames take about 0.133 s, longer than the 0.1 s tween, so it ends and calls 'done'
        // once.
        for (int i = 0; i < 4; i++) Engine.Step(DT);
        // The first tap turns the toggle on and the second turns it off, which gives 'on true' and
        // then 'on false'.
        Touch(TouchPhase.Began, 0, 0);
        Touch(TouchPhase.Ended, 0, 0);
        Touch(TouchPhase.Began, 0, 0);
        Touch(TouchPhase.Ended, 0, 0);
        Assert.Equal("done;on true;on false;", Get("log"));
        Assert.Equal(0f, btn.GetComponent<UIWidget>().alpha);

        Lua("UIHelper.ClearTweenCallback(tw)");
        tween.ResetToBeginning();
        tween.PlayForward();
        // The replayed tween runs to its end again (enabled turns false), but the log must not
        // grow after ClearTweenCallback.
        for (int i = 0; i < 4; i++) Engine.Step(DT);
        Assert.False(tween.enabled);
        Assert.Equal("done;on true;on false;", Get("log"));
    }

    [Fact]
    public void HiddenUICameraLetsNoTouchThrough()
    {
        Build();
        Set("btn", Button(0, 0));
        // With the UI camera hidden, the press and release that follow reach no button.
        Lua("clicks = 0; UIHelper.BindClickEvent(btn, function() clicks = clicks + 1 end); UIHelper.SetUICameraVisible(false)");
        Touch(TouchPhase.Began, 0, 0);
        Touch(TouchPhase.Ended, 0, 0);
        Assert.Equal(0.0, Get("clicks"));
        Lua("UIHelper.SetUICameraVisible(true)");
        Touch(TouchPhase.Began, 0, 0);
        Touch(TouchPhase.Ended, 0, 0);
        Assert.Equal(1.0, Get("clicks"));
    }
}
