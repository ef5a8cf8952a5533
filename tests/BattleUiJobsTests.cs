// Jobs 17-21: loot, floating numbers, UI tweens, show time, sound; and the rules they rest on.
using System;
using System.Collections.Generic;
using System.IO;
using LuaInterface;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit makes a new instance per test and calls Dispose after it, so each test rebuilds the scene
/// through Build and leaves through TestEnv.Cleanup.
/// </summary>
public class BattleUiJobsTests : IDisposable
{
    /// <summary>
    /// One thirtieth of a second per frame; Run turns seconds into a count of these.
    /// </summary>
    const float DT = 1f / 30;

    // A fresh scene whose Resources are the game's plus tests/Data/BattleUi (actor, loot, icon, sounds).
    static void Build()
    {
        Engine.Reset();
        // The test set is copied over the game's Resources in the j6c folder, so both sets of
        // assets are found under one data path.
        string data = TestEnv.GameData("j6c", "Resources");
        TestEnv.CopyDir(Path.Combine(TestEnv.DataDir, "BattleUi"), Path.Combine(data, "Resources"));
        Engine.SetDataPath(data);
        Engine.SetPersistentDataPath(Path.Combine(data, "Docs"));
        Scene.Build();
        UIRes.Ins.LoadResource();
        Engine.Step(DT);
    }

    public void Dispose() { TestEnv.Cleanup(); }

    /// <summary>
    /// Steps are rounded up, so at least the given time passes: 0.25 s is 7.5 frames and runs 8,
    /// about 0.267 s.
    /// </summary>
    static void Run(float seconds)
    {
        for (int i = 0; i < Mathf.CeilToInt(seconds / DT); i++) Engine.Step(DT);
    }

    /// <summary>
    /// A Knight of type 1 in camp 1 at height 0; only position and body radius vary between test
    /// actors.
    /// </summary>
    static int Actor(float x, float z, float radius = 0.5f)
    {
        return ActorManager.Ins.AddActor("Actor/Knight", 1, x, 0, z, 1, 1, radius, 8, 120, 1, 1, false, false, 0, 1, 0, 0, 0, 50, 2);
    }

    // A Lua function as the game's scripts write it: `function(...) <body> end`.
    static LuaFunction Lua(string body)
    {
        // Each call makes its own LuaState; the body's `...` receives the arguments later given to
        // Call.
        LuaState lua = new LuaState();
        return (LuaFunction)lua.DoString("return function(...) " + body + " end", "test")[0];
    }

    [Fact]
    public void LootIsThrownFallsRestsAndLeavesWithItsIconPointer()
    {
        Build();
        int killer = Actor(0, 0), source = Actor(0, 5);
        Transform hand = ActorManager.Ins.GetActor(source).transform.Find("BODYROOT/BODY/Hand");
        // The `...` is the colour passed to Call, so the loot colour comes from C#.
        Lua("local SpellAction = luanet.import_type('SpellAction'); SpellAction.LootDrop('Item_Sword', ..., 1.5, " + killer + ", " + source + ", 'Hand', 'Loot/Chest', 'Loot/ChestGlow')")
            .Call(new Color(1, 0.5f, 0, 1));

        Transform mgr = LootDropMgr.Ins.transform;
        // One drop makes one child under the loot manager.
        Assert.Equal(1, mgr.childCount);
        LootObject loot = mgr.GetChild(0).GetComponent<LootObject>();
        Assert.Equal("Item_Sword", loot.name);
        // The loot starts exactly at the source's Hand bone, the name given in the call.
        Assert.Equal(hand.position, loot.transform.position);
        Assert.Equal("Chest(Clone)", loot.objectNode.transform.GetChild(0).name);
        // No shadow while the loot is in the air.
        Assert.False(loot.shadowNode.activeSelf);

        Run(0.6f);
        // Landed and steady after 0.6 s, with its shadow now shown.
        Assert.True(loot.stabled);
        Assert.True(loot.shadowNode.activeSelf);
        Vector3 landed = loot.transform.position;
        // landed where it was thrown (within two frames' flight), away from the killer
        Assert.Equal(hand.position.y, landed.y);
        Assert.True((loot.GetTargetPosition() - landed).magnitude < 0.7f);
        // The killer is at the origin and the source at z 5, so away from the killer means a z
        // beyond the hand by more than 0.9.
        Assert.True(landed.z > hand.position.z + 0.9f);

        Run(1.6f);
        // After another 1.6 s the pick-up animation plays, and the glow's particle size is
        // expected at 0.8.
        Assert.True(loot.GetComponent<Animation>().IsPlaying("loot_up_1"));
        Assert.Equal(0.8f, loot.GetComponentInChildren<ParticleSystem>().startSize, 3);
        Transform pointer = GameObjectPointerMgr.Ins.transform.GetChild(0);
        Assert.Equal("Item_Sword", pointer.Find("PropItemGroup/HeadIcon").GetComponent<UITexture>().mainTexture.name);
        Assert.Equal(new Color(1, 0.5f, 0, 1), pointer.Find("PropItemGroup/Background").GetComponent<UISprite>().color);
        // The pointer is expected 20 pixels above the landed loot on screen, compared through the
        // layer 8 UI camera to two decimals.
        Vector3 expect = Camera.main.WorldToScreenPoint(landed) + new Vector3(0, 20, 0);
        Vector3 shown = NGUITools.FindCameraForLayer(8).WorldToScreenPoint(pointer.position);
        Assert.Equal(expect.x, shown.x, 2);
        Assert.Equal(expect.y, shown.y, 2);

        Run(2.1f);
        // 2.1 s later the loot object is gone and its pointer removed with it.
        Assert.True(loot == null);
        Assert.Equal(0, GameObjectPointerMgr.Ins.transform.childCount);

        // a landing spot 1 above the throw, as up a slope: the loot rises, then comes down onto it
        SpellAction.LootDrop("Item_Sword", Color.white, 5, killer, source, "", "", "");
        LootObject up = mgr.GetChild(mgr.childCount - 1).GetComponent<LootObject>();
        Vector3 from = up.transform.position, to = up.GetTargetPosition() + Vector3.up;
        // A launch aimed 1 above the landing spot: horizontal speed covers the gap in 0.45 s, and
        // vertical speed is (1 + 50 × 0.2025) / 0.45, about 24.7.
        up.StartDrop("Item_Sword", Color.white, 5, to, new Vector3((to.x - from.x) / 0.45f, (1 + 50 * 0.45f * 0.45f) / 0.45f, (to.z - from.z) / 0.45f), false, null, null, 0);
        Run(0.1f);
        // Still in the air after 0.1 s; landed by 0.6 s, within 0.7 of the raised spot.
        Assert.False(up.stabled);
        Run(0.5f);
        Assert.True(up.stabled);
        Assert.True((to - up.transform.position).magnitude < 0.7f);
    }

    [Fact]
    public void NumbersShowAboveActorsInTheirStyleAndGo()
    {
        Build();
        int id = Actor(3, 1);
        Lua("local BloodManager = luanet.import_type('BloodManager'); BloodManager.PlayBlood(" + id + ", 102, '200')"
            + "; local NumUpManager = luanet.import_type('NumUpManager'); NumUpManager.PlayUpNum(0.1, 0.2, 0.3, 'Lv+1', 0, 0.5, 28, 1, 1, 0)"
            + "; NumUpManager.PlayFadeNum(0, -0.2, 'x2', 7); NumUpManager.PlayFadeNum(0, -0.2, 'x3', 7)").Call();
        Engine.Step(DT);

        Transform blood = BloodManager.Ins.transform.GetChild(0);
        UILabel label = blood.GetComponent<UILabel>();
        // The label holds the damage as a negative number; the test accepts 190 to 210 for the 200
        // passed.
        int value = -int.Parse(label.text);
        Assert.InRange(value, 190, 210);
        Assert.Equal(new Color(0.9607843f, 0.10980392f, 0f, 1), label.gradientTop);
        Assert.True(blood.GetComponent<Animation>().IsPlaying("BloodUp_Hurt"));
        // 30 pixels above the actor's hp bar
        Vector3 expect = Camera.main.WorldToScreenPoint(new Vector3(3, 2, 1)) + new Vector3(0, 30, 0);
        // The hp bar point is 2 above the actor's spot at (3,0,1); the number is compared through
        // the layer 8 UI camera.
        Vector3 shown = NGUITools.FindCameraForLayer(8).WorldToScreenPoint(blood.position);
        Assert.Equal(expect.x, shown.x, 2);
        Assert.Equal(expect.y, shown.y, 2);

        Transform nums = NumUpManager.Ins.transform;
        // Three plays leave two labels: of the two fade numbers only 'x3' remains.
        Assert.Equal(2, nums.childCount);
        UILabel up = nums.GetChild(0).GetComponent<UILabel>(), fade = nums.GetChild(1).GetComponent<UILabel>();
        Assert.Equal(new[] { "Lv+1", "x3" }, new[] { up.text, fade.text });
        // Yellow, at whatever alpha the label has at this moment.
        Assert.Equal(new Color(1, 1, 0, up.alpha), up.color);
        Assert.Equal(28, up.fontSize);
        Assert.Equal("Title", fade.trueTypeFont.name);
        Run(0.25f);
        // Starting at 0.3, the rising number is between 0.3 and 0.4 after 0.25 s, while the fade
        // number stays where it was put.
        Assert.InRange(up.transform.position.y, 0.3f, 0.4f);
        Assert.Equal(new Vector3(0, -0.2f, 0), fade.transform.position);

        Run(0.85f);
        // After about 1.1 s in all, the blood number is hidden, not destroyed, and both other
        // numbers are gone.
        Assert.False(blood.gameObject.activeSelf);
        Assert.Equal(0, nums.childCount);
        // the hidden number is the one shown next
        BloodManager.PlayBlood(id, 401, "Miss");
        Engine.Step(DT);
        Assert.Equal(1, BloodManager.Ins.transform.childCount);
        // The next blood number reuses that hidden label: still one child, and the same UILabel
        // now reads Miss.
        Assert.Equal("Miss", label.text);
    }

    [Fact]
    public void UiTweensRunOnClonesThenCallLua()
    {
        Build();
        GameObject icon = NGUITools.AddChild(GameObject.Find("_ROOT/_UI_ROOT"), Resources.Load("UILayout/UIAtlas/CommonTexture") as GameObject);
        Vector3 a = new Vector3(-0.5f, 0, 0), b = new Vector3(0.5f, 0.4f, 0);
        // Four tweens on one icon: a lone fly, a scale and a fly sharing sequence 4, and an alpha
        // fade with -1 and 0.3 as its last two arguments.
        LuaFunction log = (LuaFunction)Lua("local go, a, b = ...; local log = ''; local T = luanet.import_type('ObjectTweenManager')"
            + "; T.PlayFly(go, a, b, 0.6, function() log = log .. 'fly;' end)"
            + "; T.PlayScale(go, a, b, 0.2, function() log = log .. 'scale;' end, 4)"
            + "; T.PlayFly(go, b, a, 0.1, function() log = log .. 'joined;' end, 4)"
            + "; T.PlayAlpha(go, 1, 0, 0.1, function() log = log .. 'alpha;' end, -1, 0.3)"
            + "; return function() return log end").Call(icon, a, b)[0];

        Transform mgr = ObjectTweenManager.Ins.transform;
        // Two clones so far, the lone fly and one for sequence 4; the alpha clone is not yet
        // there.
        Assert.Equal(2, mgr.childCount);
        Transform fly = mgr.GetChild(0), scaled = mgr.GetChild(1);
        Assert.NotNull(scaled.GetComponent<TweenPosition>());
        Run(0.3f);
        Assert.InRange(fly.position.x, -0.2f, 0.1f);
        // At 0.3 s only the 0.2 s scale has called back, and its clone is destroyed.
        Assert.Equal("scale;", log.Call()[0]);
        Assert.True(scaled == null);
        Run(0.05f);
        // At 0.35 s the alpha clone has appeared and is part way through its fade.
        Assert.Equal(2, mgr.childCount);
        Assert.InRange(mgr.GetChild(1).GetComponent<UITexture>().alpha, 0.01f, 0.99f);

        Run(0.3f);
        // Callbacks come in order of finishing: scale at 0.2 s, alpha at 0.3 + 0.1 = 0.4 s, fly at
        // 0.6 s.
        Assert.Equal("scale;alpha;fly;", log.Call()[0]);
        Assert.Equal(0, mgr.childCount);
        // The source icon keeps its position and alpha, since every tween ran on a clone.
        Assert.Equal(Vector3.zero, icon.transform.localPosition);
        Assert.Equal(1f, icon.GetComponent<UITexture>().alpha);

        // a source with its own TweenPosition still flies; a second fly of a sequence restarts the
        // move, and the task ends when that move does
        GameObject tweened = NGUITools.AddChild(icon.transform.parent.gameObject, icon);
        tweened.AddComponent<TweenPosition>().enabled = false;
        log = (LuaFunction)Lua("local go, plain, a, b = ...; local log = ''; local T = luanet.import_type('ObjectTweenManager')"
            + "; T.PlayFly(go, a, b, 0.1, function() log = log .. 'own;' end)"
            + "; T.PlayFly(plain, a, b, 0.6, function() log = log .. 'seq;' end, 7); T.PlayFly(plain, b, a, 0.15, nil, 7)"
            + "; return function() return log end").Call(tweened, icon, a, b)[0];
        // After 0.25 s both tasks have ended: the 0.1 s fly, and sequence 7, whose 0.15 s second
        // fly ends it well before the first fly's 0.6 s.
        Run(0.25f);
        Assert.Equal("own;seq;", log.Call()[0]);
        Assert.Equal(0, mgr.childCount);
    }

    static GameObject Body(int id)
    {
        return ActorManager.Ins.GetActor(id).transform.Find("BODYROOT/BODY").gameObject;
    }

    static bool Frozen(int id)
    {
        // Frozen means both the show-time flag and an animator speed below 0.001.
        return ActorManager.Ins.GetActor(id).GetComponent<ActorControl>().IsFrozenByShowTime() && Body(id).GetComponent<Animator>().speed < 0.001f;
    }

    [Fact]
    public void ShowTimeFreezesTheSceneAroundTheSpotlightedActor()
    {
        Build();
        int hero = Actor(0, 0), monster = Actor(3, 0);
        SceneManager scene = SceneManager.Ins;
        GameObject camera = GameObject.Find("_ROOT/_BATTLE/CameraGroup/SceneCamera");
        // The camera is turned off first so that Enter can be seen to turn it back on, with its
        // listener on and the UI centre's off.
        camera.SetActive(false);
        scene.Enter();
        Assert.True(camera.activeSelf && camera.GetComponent<AudioListener>().enabled);
        Assert.False(GameObject.Find("_ROOT/_UI_ROOT/_UI_AUDIO_CENTER").GetComponent<AudioListener>().enabled);

        // Fired as Lua would fire it, with the actor id as a double.
        Eventer._Fire("ActorZoomInOut", (double)hero, true);
        Assert.True(ActorManager.Ins.GetActor(hero).transform.Find("BODYROOT").GetComponent<Animation>().IsPlaying("Actor_Show_Begin"));
        scene.cameraGroup.GetComponent<Animation>().clips = "Camera_Skill=1";
        // Only a clip listed on the camera group's Animation plays, so an unknown name returns
        // false.
        Assert.False(scene.PlayCameraAnimation("Camera_None"));
        Assert.True(scene.PlayCameraAnimation("Camera_Skill") && scene.cameraGroup.GetComponent<Animation>().IsPlaying("Camera_Skill"));

        GameObject fx = new GameObject("Fx"); // an effect whose renderer has no material
        fx.tag = "EffectObject";
        fx.AddComponent<MeshRenderer>();
        // BeginShade puts the spotlit hero's body on layer 10 and freezes the other actor, which
        // stays on layer 0.
        scene.BeginShade(hero);
        Assert.True(scene.shadeControl.gameObject.activeSelf);
        Assert.Equal(10, Body(hero).layer);
        Assert.False(Frozen(hero));
        Assert.True(Frozen(monster));
        Assert.Equal(0, Body(monster).layer);
        scene.EndShade();
        // One frame after EndShade the shade is off, the hero is back on layer 0 and the monster's
        // animator runs at speed 1.
        Engine.Step(DT);
        Assert.False(scene.shadeControl.gameObject.activeSelf);
        Assert.Equal(0, Body(hero).layer);
        Assert.False(Frozen(monster));
        Assert.Equal(1f, Body(monster).GetComponent<Animator>().speed);
        // The effect whose renderer has no material is left without a SpellFrozenState.
        Assert.Null(fx.GetComponent<SpellFrozenState>());

        scene.SetGfxQualityLevel(2);
        Assert.Equal(2, scene.GetGfxQualityLevel());
        Assert.Equal(GfxSetting.cullingMask, camera.GetComponent<Camera>().cullingMask);
        scene.Leave();
        // Leave turns the scene camera off and hands the listener back to the UI centre.
        Assert.False(camera.activeSelf);
        Assert.True(GameObject.Find("_ROOT/_UI_ROOT/_UI_AUDIO_CENTER").GetComponent<AudioListener>().enabled);
    }

    [Fact]
    public void SoundsPlayOnTheUiCentreOrOnTheActor()
    {
        Build();
        int hero = Actor(0, 0), dummy = ActorManager.Ins.AddDummy(1, 0, 1, 0);
        AudioSource ui = GameObject.Find("_ROOT/_UI_ROOT/_UI_AUDIO_CENTER").GetComponent<AudioSource>();
        AudioSource own = ActorManager.Ins.GetActor(hero).GetComponent<AudioSource>();
        // Calls any SpellAction method by name with up to three arguments, as the game's Lua does.
        LuaFunction play = Lua("local SpellAction = luanet.import_type('SpellAction'); local f, a, b, c = ...; SpellAction[f](a, b, c)");

        play.Call("PlayBornSound", "Sound/Born");
        Assert.Equal("Born", ui.lastOneShot.name);
        play.Call("PlayActorSound", hero, "Sound/Hit", false);
        Assert.Equal("Hit", own.lastOneShot.name);
        // The hero's sound went to its own source; the UI centre still has only the born sound.
        Assert.Equal(1, ui.oneShotCount);
        // without a source of its own an actor's sound plays on the UI centre if important, else not at all
        play.Call("PlayActorSound", dummy, "Sound/Hit", false);
        // The dummy has no source of its own, so an unimportant sound is dropped and the count
        // stays 1.
        Assert.Equal(1, ui.oneShotCount);
        play.Call("PlayActorSound", dummy, "Sound/Hit", true);
        Assert.Equal("Hit", ui.lastOneShot.name);
        // a missing actor's sound is still heard; a missing clip is not played
        play.Call("PlayActorSound", 999, "Sound/Born", false);
        play.Call("PlaySound", "Sound/None");
        // The missing actor's sound plays on the UI centre, making 3, and the missing clip adds
        // nothing.
        Assert.Equal(3, ui.oneShotCount);
        Assert.Equal("Born", ui.lastOneShot.name);
    }

    /// <summary>
    /// Drops one loot and returns its landing spot relative to the source, flattened onto the
    /// ground plane.
    /// </summary>
    static Vector3 Drop(int killer, int source)
    {
        SpellAction.LootDrop("Item_Sword", Color.white, 5, killer, source, "", "", "");
        Transform mgr = LootDropMgr.Ins.transform;
        Vector3 target = mgr.GetChild(mgr.childCount - 1).GetComponent<LootObject>().GetTargetPosition();
        target.y = 0;
        return target - ActorManager.Ins.GetActor(source).transform.position;
    }

    [Fact]
    public void LootLandsAwayFromTheKillerBeyondTheBodyAndApartFromOtherLoot()
    {
        Build();
        // The killer stays at the origin and each round's source is farther along +x, so away from
        // the killer is +x.
        int killer = Actor(0, 0);
        for (int round = 1; round <= 20; round++)
        {
            // a big body throws farther, each loot at least 2 units from the other when it can
            int big = Actor(50 * round, 0, 10);
            Vector3 first = Drop(killer, big), second = Drop(killer, big);
            // Two drops in the same round must land at least 2 apart.
            Assert.True((first - second).magnitude >= 2f, "round " + round);
            foreach (Vector3 v in new[] { first, second })
            {
                // For radius 10 the throw is 11 to 12.5 from the source's centre.
                Assert.InRange(v.magnitude, 11f - 1e-3f, 12.5f + 1e-3f);
                // 0.4999 rather than 0.5 allows float error at the 60 degree edge.
                Assert.True(Vector3.Dot(Vector3.right, v.normalized) >= 0.4999f); // within 60 degrees
            }
        }
        // a small body throws at least 2 units; with no killer the loot goes behind the source
        int small = Actor(0, -50);
        // Killer id 0 names no actor, so there is no side to throw away from.
        Vector3 behind = Drop(0, small);
        // For radius 0.5 the throw is 2 to 3.5.
        Assert.InRange(behind.magnitude, 2f - 1e-3f, 3.5f + 1e-3f);
        Assert.True(Vector3.Dot(Vector3.back, behind.normalized) >= 0.4999f);
    }

    [Fact]
    public void OneActorsNumbersComeATenthOfASecondApartOthersDoNotWait()
    {
        Build();
        int a = Actor(0, 0), b = Actor(3, 0);
        float start = Time.time;
        // Three numbers for actor a in one frame, one for b, and a fourth for a with a 0.5 delay.
        foreach (string n in new[] { "1", "2", "3" }) BloodManager.PlayBlood(a, 302, n);
        BloodManager.PlayBlood(b, 302, "9");
        BloodManager.PlayBlood(a, 302, "4", 0.5f);
        Dictionary<string, float> shown = new Dictionary<string, float>();
        for (int i = 0; i < 20; i++)
        {
            Engine.Step(DT);
            foreach (UILabel label in BloodManager.Ins.GetComponentsInChildren<UILabel>())
                if (!shown.ContainsKey(label.text)) shown[label.text] = Time.time - start;
        }
        // Style 302 shows each text with a plus sign.
        Assert.Equal(new[] { "+1", "+2", "+3", "+4", "+9" }, new SortedSet<string>(shown.Keys));
        // b's number is not held behind a's queue; it shows in the same frame as +1.
        Assert.Equal(shown["+1"], shown["+9"]);
        // each shown on the first frame at or after its due time: 0, 0.1, 0.2 for one actor; 0.5 stays 0.5
        float[] due = { 0f, 0.1f, 0.2f };
        // Each due time gets one frame's leeway.
        for (int i = 0; i < 3; i++) Assert.InRange(shown["+" + (i + 1)], due[i] - 1e-4f, due[i] + DT + 1e-4f);
        Assert.InRange(shown["+4"], 0.5f - 1e-4f, 0.5f + DT);
    }

    [Fact]
    public void NestedShadesRestoreOnlyWhenTheOutermostEnds()
    {
        Build();
        int hero = Actor(0, 0), mage = Actor(-3, 0), monster = Actor(3, 0);
        SceneManager scene = SceneManager.Ins;
        SpellAction.LootDrop("Item_Sword", Color.white, 5, hero, monster, "", "", "");
        // A loot object in the scene lets the test see what the shade does to its layer.
        GameObject loot = LootDropMgr.Ins.transform.GetChild(0).gameObject;

        scene.BeginShade(hero);
        scene.BeginShade(mage);
        // Loot goes to layer 10 too while shaded.
        Assert.Equal(10, loot.layer);
        scene.EndShade();
        Engine.Step(DT);
        // One EndShade after two BeginShades keeps the shade: both actors stay lit on layer 10 and
        // the monster stays frozen.
        Assert.True(scene.shadeControl.gameObject.activeSelf);
        Assert.Equal(new[] { 10, 10 }, new[] { Body(hero).layer, Body(mage).layer });
        Assert.True(Frozen(monster));
        Assert.False(Frozen(hero) || Frozen(mage));
        // an actor sent back to the shade freezes there
        scene.ShadeActor(mage);
        Assert.Equal(0, Body(mage).layer);
        Assert.True(Frozen(mage));

        scene.EndShade();
        Engine.Step(DT);
        Assert.False(scene.shadeControl.gameObject.activeSelf);
        // The outer end restores layer 0 to body and loot and unfreezes everyone, the mage
        // included.
        Assert.Equal(new[] { 0, 0 }, new[] { Body(hero).layer, loot.layer });
        Assert.False(Frozen(monster) || Frozen(mage));
        // an extra end changes nothing: the next shade freezes the scene again
        scene.EndShade();
        scene.BeginShade(mage);
        // The hero is not the subject of this shade, so it freezes as well.
        Assert.True(Frozen(monster) && Frozen(hero));
        Assert.True(scene.shadeControl.gameObject.activeSelf);
    }
}
