// Jobs 23 (camera and view helpers) and 24 (UI widgets) on the scene and the stand-in UI, then the tab and radio group rules.
using System;
using UnityEngine;
using Xunit;

public class ViewWidgetJobsTests : IDisposable
{
    const float DT = 1f / 32; // exact in float, so timed widgets land on their marks

    // The scene in development mode (Boot.lua running) with a fresh documents folder.
    GameObject Build()
    {
        TestEnv.FreshEngine("j7b");
        TestEnv.BuildDevScene(DT);
        return GameObject.Find("_ROOT/_UI_ROOT");
    }

    public void Dispose() { TestEnv.Cleanup(); }

    static void Steps(int n) { for (int i = 0; i < n; i++) Engine.Step(DT); }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.layer = parent.layer;
        go.transform.parent = parent.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        return go;
    }

    // A UI button: a sprite of 100x40 with its collider.
    static GameObject Button(GameObject parent, string name, float x = 0)
    {
        GameObject go = Child(parent, name);
        go.transform.localPosition = new Vector3(x, 0, 0);
        UISprite sprite = go.AddComponent<UISprite>();
        sprite.spriteName = "off";
        sprite.SetDimensions(100, 40);
        go.AddComponent<BoxCollider>().size = new Vector3(100, 40, 1);
        return go;
    }

    // A touch that begins and ends on the object, seen by the UI camera.
    static void Tap(GameObject go)
    {
        Vector3 p = NGUITools.FindCameraForLayer(go.layer).WorldToScreenPoint(go.transform.position);
        Engine.SetTouches(new Touch(1, p, TouchPhase.Began));
        Engine.Step(DT);
        Engine.SetTouches(new Touch(1, p, TouchPhase.Ended));
        Engine.Step(DT);
    }

    static void Touch(Vector2 p, TouchPhase phase) { Engine.SetTouches(new Touch(0, p, phase)); Engine.Step(DT); }

    static void Near(float expected, float actual, float tolerance = 0.01f) { Assert.InRange(actual, expected - tolerance, expected + tolerance); }

    static float Signed(float angle) { return angle > 180 ? angle - 360 : angle; }

    [Fact]
    public void ViewsKeepTheirShapeAndTurnByEventsAndTouches()
    {
        Build();
        Transform cam = Camera.main.transform;

        // 4:3 screen: the camera is letterboxed, the post scaled by aspect / 10; then a 2:1 screen
        Engine.SetScreenSize(1024, 768);
        cam.gameObject.AddComponent<CameraAspectKeeper>();
        GameObject post = new GameObject("Post");
        post.AddComponent<LotteryPostAspectKeeper>();
        Engine.Step(DT);
        Rect r = Camera.main.rect;
        Near(0.125f, r.y); Near(0.75f, r.height); Near(1, r.width);
        Near(0.1333f, post.transform.localScale.x, 0.001f);
        Engine.SetScreenSize(1440, 720);
        Engine.Step(DT);
        r = Camera.main.rect;
        Near(0.0556f, r.x, 0.001f); Near(0.8889f, r.width, 0.001f); Near(1, r.height);
        Near(0.2f, post.transform.localScale.y, 0.001f);
        Engine.SetScreenSize(1280, 720);

        // the event turns the main camera's yaw over frames, keeping its pitch, then the component rests
        SceneCameraRotation rotation = new GameObject("Rotation").AddComponent<SceneCameraRotation>();
        Assert.False(rotation.enabled);
        Eventer._Fire("RotateSceneCamera", 90.0, 0.25);
        Steps(2);
        Near(45, cam.eulerAngles.y, 0.1f);
        Steps(3);
        Near(90, cam.eulerAngles.y, 0.1f);
        Near(45, cam.eulerAngles.x, 0.1f);
        Assert.False(rotation.enabled);

        // a sign locked to yaw faces the main camera level; one under an alter-camera group faces that camera
        GameObject sign = new GameObject("Sign");
        sign.SetActive(false);
        sign.transform.position = new Vector3(5, 0, 0);
        sign.AddComponent<LookRotation>().lockAxis = new Vector3(1, 0, 0);
        sign.SetActive(true);
        Vector3 toCam = cam.position - sign.transform.position;
        toCam.y = 0;
        Near(0, (sign.transform.forward - toCam.normalized).magnitude, 0.001f);
        GameObject other = new GameObject("OtherCamera");
        other.transform.position = new Vector3(0, 0, 20);
        GameObject group = new GameObject("Signs");
        group.AddComponent<LookRotationCameraAlter>().alterCamera = other.AddComponent<Camera>();
        GameObject flag = Child(group, "Flag");
        flag.AddComponent<LookRotation>();
        Steps(2);
        Near(0, (flag.transform.forward - Vector3.forward).magnitude, 0.001f);

        // the spinner turns by its step each frame
        GameObject spinner = new GameObject("Spinner");
        spinner.AddComponent<SimpleAnimationRotate>().rotate = new Vector3(0, 10, 0);
        Steps(3);
        Near(30, spinner.transform.eulerAngles.y, 0.01f);

        // a one-finger drag to the right tilts the scene; released, it keeps turning to its limit
        GameObject world = new GameObject("World");
        DragScene drag = world.AddComponent<DragScene>();
        Engine.Step(DT);
        Assert.Same(drag, DragScene.Ins());
        Touch(new Vector2(600, 300), TouchPhase.Began);
        Touch(new Vector2(660, 300), TouchPhase.Moved);
        Touch(new Vector2(720, 300), TouchPhase.Moved);
        Assert.True(drag.IsMoving());
        Assert.True(drag.IsDraged());
        float tilt = Signed(world.transform.eulerAngles.z);
        Near(120 / (1280 / 11f), tilt, 0.01f);
        Touch(new Vector2(720, 300), TouchPhase.Ended);
        Assert.False(drag.IsMoving());
        Steps(5);
        Assert.True(Signed(world.transform.eulerAngles.z) > tilt);
        Steps(60);
        Near(4, Signed(world.transform.eulerAngles.z), 0.01f);
        Near(0, Signed(world.transform.eulerAngles.x), 0.01f);

        // switched off by the event, touches no longer turn it
        Eventer._Fire("DragEnable", false);
        Touch(new Vector2(600, 300), TouchPhase.Began);
        Touch(new Vector2(300, 300), TouchPhase.Moved);
        Near(4, Signed(world.transform.eulerAngles.z), 0.01f);
    }

    [Fact]
    public void ButtonsSwapTheirLookOnClicksAndPresses()
    {
        GameObject ui = Build();
        // a tab that can cancel: a tap selects it (pressed sprite, label colour, its onClick with current set), a click deselects it
        GameObject tabGo = Button(ui, "Tab");
        UILabel label = Child(tabGo, "Label").AddComponent<UILabel>();
        label.color = Color.white;
        UITabSelectButton tab = tabGo.AddComponent<UITabSelectButton>();
        tab.pressedSprite = "on";
        tab.label = label.gameObject;
        tab.pressedColor = Color.yellow;
        tab.canCancel = true;
        int clicks = 0;
        EventDelegate.Add(tab.onClick, () => { Assert.Same(tab, UITabSelectButton.current); clicks++; });
        Engine.Step(DT);
        Tap(tabGo);
        Assert.True(tab.isSelected);
        Assert.Equal("on", tabGo.GetComponent<UISprite>().spriteName);
        Assert.Equal(Color.yellow, label.color);
        UICamera.Click(tabGo);
        Assert.False(tab.isSelected);
        Assert.Equal("off", tabGo.GetComponent<UISprite>().spriteName);
        Assert.Equal(Color.white, label.color);
        Assert.Equal(2, clicks);
        // a tab set disabled before anything touched it, or enabled with its collider off, looks disabled
        UITabSelectButton off = Button(ui, "Off", 400).AddComponent<UITabSelectButton>();
        off.disabledSprite = "gray";
        off.isEnabled = false;
        Assert.Equal("gray", off.GetComponent<UISprite>().spriteName);
        GameObject shut = Button(ui, "Shut", -400);
        shut.collider.enabled = false;
        shut.SetActive(false);
        shut.AddComponent<UITabSelectButton>().disabledSprite = "gray";
        shut.SetActive(true);
        Assert.Equal("gray", shut.GetComponent<UISprite>().spriteName);

        // a multi-layer button shows one layer: normal, pressed while held, disabled when set so
        GameObject multi = Button(ui, "Multi", 200);
        MultiLayerButton mb = multi.AddComponent<MultiLayerButton>();
        mb.normalLayer = Child(multi, "Normal");
        mb.pressLayer = Child(multi, "Press");
        mb.disableLayer = Child(multi, "Disable");
        Engine.Step(DT);
        Assert.NotNull(multi.GetComponent<UIButton>());
        Func<string> shown = () => (mb.normalLayer.activeSelf ? "N" : "") + (mb.pressLayer.activeSelf ? "P" : "") + (mb.disableLayer.activeSelf ? "D" : "");
        Assert.Equal("N", shown());
        UICamera.Press(multi, true);
        Assert.Equal("P", shown());
        UICamera.Press(multi, false);
        Assert.Equal("N", shown());
        mb.SetDisableState();
        Assert.Equal("D", shown());

        // a button that hides its target when clicked
        GameObject closeGo = Button(ui, "Close", -200);
        GameObject window = Child(ui, "Window");
        UIButtonActivate close = closeGo.AddComponent<UIButtonActivate>();
        close.target = window;
        close.state = false;
        Engine.Step(DT);
        Tap(closeGo);
        Assert.False(window.activeSelf);
    }

    [Fact]
    public void LanguageListAndPrefabTemplateFillThemselvesAtStart()
    {
        GameObject ui = Build();
        Localization.language = "Chinese";
        UIPopupList list = Child(ui, "Languages").AddComponent<LanguageSelection>().GetComponent<UIPopupList>();
        list.items.Add("Old");
        Engine.Step(DT);
        Assert.Equal(new[] { "Chinese", "English" }, list.items.ToArray());
        Assert.Equal("Chinese", list.value);
        list.value = "English";
        Assert.Equal("English", Localization.language);

        // the template clears its children and holds one copy of the prefab, laid at its origin on its layer
        GameObject prefab = new GameObject("Item");
        prefab.transform.position = new Vector3(50, 60, 0);
        prefab.transform.localScale = new Vector3(3, 3, 3);
        Child(prefab, "Icon");
        GameObject holder = Child(ui, "Slot");
        Child(holder, "Old1");
        Child(holder, "Old2");
        holder.AddComponent<UIPrefabTemplate>().prefabObj = prefab;
        Steps(2);
        Assert.Equal(1, holder.transform.childCount);
        Transform copy = holder.transform.GetChild(0);
        Assert.Equal("Item(Clone)", copy.name);
        Assert.NotNull(copy.Find("Icon"));
        Assert.Equal(ui.layer, copy.gameObject.layer);
        Assert.Equal(Vector3.zero, copy.localPosition);
        Assert.Equal(Vector3.one, copy.localScale);
    }

    [Fact]
    public void NumbersRollAndScrollsRiseSpringAndTellLua()
    {
        Build();
        GameObject go = new GameObject("Roll");
        UISlider slider = go.AddComponent<UISlider>();
        UILabel label = go.AddComponent<UILabel>();
        RollNumber roll = go.AddComponent<RollNumber>();
        GameObject loot = new GameObject("Loot");
        AnimatedScroll scroll = loot.AddComponent<AnimatedScroll>();
        // set from Lua as the game's scripts do, in the frame the widgets are created
        LuaManager.Ins.GetLuaState().LoadString(@"local roll, scroll = ...
            roll.progressTotalTime = 1; roll.progressValue = 0.8; roll.rollNumTotalTime = 2; roll.rollNumValue = 100
            scroll.time = 1; scroll.yOffset = 100; scroll.springOffset = 10; scroll.playState = true", "widgets").Call(roll, scroll);
        Steps(16); // 0.5 s
        Near(0.4f, slider.value, 0.001f);
        Assert.Equal("25", label.text);
        Near(100 * 0.5f / 0.618f, loot.transform.localPosition.y, 0.01f);
        Steps(8); // 0.75 s: springing back from 10 above the target
        Near(110 - 10 * (0.75f - 0.618f) / 0.382f, loot.transform.localPosition.y, 0.01f);
        Steps(8); // 1 s: the scroll rests on its target and tells Lua once
        Assert.Equal(100, loot.transform.localPosition.y);
        Assert.Equal(0.8f, slider.value);
        Steps(32);
        Assert.Equal("100", label.text);
        Assert.Equal(1.0, LuaManager.Ins.DoString("return eventCounts.FastGame_ShowNextLoot")[0]);
    }

    [Fact]
    public void LooksFollowTheirFieldsAndGrayCanBeSwitched()
    {
        GameObject ui = Build();
        GameObject go = Child(ui, "Look");
        UIWidget widget = go.AddComponent<UIWidget>();
        UIPanel panel = go.AddComponent<UIPanel>();
        go.AddComponent<AnimatedAlpha>().alpha = 0.3f;
        AnimatedColor color = Child(ui, "Tint").AddComponent<AnimatedColor>();
        color.color = new Color(1, 0, 0, 0.5f);
        Engine.Step(DT);
        Assert.Equal(0.3f, widget.alpha);
        Assert.Equal(0.3f, panel.alpha);
        Assert.Equal(new Color(1, 0, 0, 0.5f), color.GetComponent<UIWidget>().color);

        GameObject pic = Child(ui, "Picture");
        UITexture texture = pic.AddComponent<UITexture>();
        InterpolatorUVRect uv = pic.AddComponent<InterpolatorUVRect>();
        uv.from = new Rect(0, 0, 1, 1);
        uv.to = new Rect(0.5f, 0.5f, 0.5f, 0.5f);
        uv.factor = 0.5f;
        Engine.Step(DT);
        Assert.Equal(new Rect(0.25f, 0.25f, 0.75f, 0.75f), texture.uvRect);
        uv.factor = 3;
        Engine.Step(DT);
        Assert.Equal(uv.to, texture.uvRect);

        Shader normal = new Shader("Unlit/Transparent Colored"), gray = new Shader("Unlit/Gray");
        GrayTexture g1 = pic.AddComponent<GrayTexture>();
        EquipTexture g2 = pic.AddComponent<EquipTexture>();
        GrayTextureMask g3 = pic.AddComponent<GrayTextureMask>();
        g1.normal = g2.normal = normal; g1.gray = g2.gray = gray;
        g3.normal = new Material(normal); g3.gray = new Material(gray);
        g1.setGray();
        Assert.Same(gray, texture.shader);
        g2.setNormal();
        Assert.Same(normal, texture.shader);
        g3.setGray();
        Assert.Same(g3.gray, texture.material);
        g3.setNormal();
        Assert.Same(g3.normal, texture.material);
    }

    [Fact]
    public void TabsOfOneGroupExcludeEachOtherOnlyWhileEnabled()
    {
        GameObject ui = Build();
        UITabSelectButton a = Button(ui, "A", -200).AddComponent<UITabSelectButton>();
        UITabSelectButton b = Button(ui, "B", 0).AddComponent<UITabSelectButton>();
        UITabSelectButton c = Button(ui, "C", 200).AddComponent<UITabSelectButton>();
        UITabSelectButton free1 = Button(ui, "F1", 400).AddComponent<UITabSelectButton>();
        UITabSelectButton free2 = Button(ui, "F2", -400).AddComponent<UITabSelectButton>();
        a.group = b.group = c.group = 1;
        b.canCancel = true;
        Engine.Step(DT);
        Tap(a.gameObject);
        Tap(b.gameObject);
        Assert.False(a.isSelected);
        Assert.True(b.isSelected);
        Assert.Same(b, UITabSelectButton.GetActiveTabSelectButton(1));
        // canCancel: a second click deselects it; without it the tab stays selected
        UICamera.Click(b.gameObject);
        Assert.False(b.isSelected);
        UICamera.Click(b.gameObject);
        // group 0 tabs don't exclude each other
        UICamera.Click(free1.gameObject);
        UICamera.Click(free2.gameObject);
        UICamera.Click(free2.gameObject);
        Assert.True(free1.isSelected && free2.isSelected);
        // a disabled tab (collider off) ignores clicks and is skipped as the group's active tab
        a.isEnabled = false;
        UICamera.Click(a.gameObject);
        Assert.False(a.isSelected);
        Assert.Same(b, UITabSelectButton.GetActiveTabSelectButton(1));
        // a tab on a hidden object leaves the list, so the group no longer reaches it
        b.gameObject.SetActive(false);
        c.isSelected = true;
        Assert.True(b.isSelected);
        b.gameObject.SetActive(true);
        a.isEnabled = true;
        a.isSelected = true;
        Assert.False(b.isSelected || c.isSelected);
    }

    [Fact]
    public void RadioButtonsCheckOneOfTheirGroupAmongSiblings()
    {
        GameObject ui = Build();
        GameObject row = Child(ui, "Row"), other = Child(ui, "OtherRow");
        Func<GameObject, int, bool, RadioButton> radio = (parent, groupId, check) =>
        {
            GameObject go = Button(parent, "Radio");
            RadioButton rb = go.AddComponent<RadioButton>();
            rb.normalLayer = Child(go, "Normal");
            rb.pressLayer = Child(go, "Press");
            rb.groupId = groupId;
            rb.check = check;
            return rb;
        };
        RadioButton r1 = radio(row, 1, false), r2 = radio(row, 1, true), r3 = radio(row, 1, false);
        RadioButton g2 = radio(row, 2, true), far = radio(other, 1, true);
        Engine.Step(DT);
        Func<RadioButton, string> look = rb => (rb.check ? "C" : "-") + (rb.pressLayer.activeSelf ? "P" : "N");
        Assert.Equal("-N CP -N", look(r1) + " " + look(r2) + " " + look(r3));
        // pressing another checks it; releasing keeps it checked; other groups and other parents stay
        UICamera.Press(r3.gameObject, true);
        UICamera.Press(r3.gameObject, false);
        Assert.Equal("-N -N CP", look(r1) + " " + look(r2) + " " + look(r3));
        Assert.Equal("CP CP", look(g2) + " " + look(far));
        r1.Check();
        Assert.Equal("CP -N -N", look(r1) + " " + look(r2) + " " + look(r3));
    }
}
