// Jobs 13 (actors) and 14 (actor control and poses) and the battle record, through the scene, Lua and the test body Data/Actor/Soldier.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit makes a new instance for each test and calls Dispose after it, so every test starts its
/// own battle through StartBattle and ends with TestEnv.Cleanup; ActorManager.Ins and its static
/// debug flag outlive a test, which is why both are reset.
/// </summary>
public class ActorJobsTests : IDisposable
{
    /// <summary>
    /// One fixed step of a thirtieth of a second drives both the dev scene and every Engine.Step,
    /// so 30 steps make one second of game time.
    /// </summary>
    const float DT = 1f / 30;

    // The scene in development mode (Boot.lua running), the test body copied into the output's
    // Resources, a fresh documents folder, a new battle.
    static ActorManager StartBattle()
    {
        TestEnv.FreshEngine("j6a");
        TestEnv.CopyDir(Path.Combine(TestEnv.DataDir, "Actor"), Path.Combine(Application.dataPath, "Resources", "Actor"));
        // Record mode is on at the start; the first test turns it off later to check that walking
        // in replay leaves the position to the record.
        GameMode.SetRecordMode(true);
        // This flag is static and the record test turns it off partway through, so each battle
        // sets it again.
        ActorManager.DEBUG_WRITE_BATTLE_RECORD = true;
        TestEnv.BuildDevScene(DT);
        ActorManager.Ins.ClearAll(); // actor ids are static
        ActorManager.Ins.EnterBattle();
        return ActorManager.Ins;
    }

    public void Dispose()
    {
        // Set back to true because the record test leaves this static flag false, and the next
        // test would otherwise begin without a record.
        ActorManager.DEBUG_WRITE_BATTLE_RECORD = true;
        TestEnv.Cleanup();
    }

    static object[] Lua(string code) { return LuaManager.Ins.DoString(code); }

    /// <summary>
    /// Every argument except camp, position and sequence is fixed, so test actors differ only in
    /// those; the second argument is the type id that GetActorTypeId returns, here 100 plus the
    /// camp.
    /// </summary>
    static int Add(ActorManager am, int camp, float x, float z, int sequence = 1)
    {
        return am.AddActor("Actor/Soldier", 100 + camp, x, 0, z, camp, 1, 0.5f, 8, 120, 1, 1, true, false, sequence, 1.2f, 0, 0, 0, 50, 2);
    }

    /// <summary>
    /// Advances n fixed frames; 15 steps are half a second.
    /// </summary>
    static void Steps(int n) { for (int i = 0; i < n; i++) Engine.Step(DT); }

    static Animator Anim(ActorManager am, int id) { return am.GetActor(id).GetComponent<ActorControl>().GetAnimator(); }

    /// <summary>
    /// The direction's height is dropped before normalising, so only the horizontal heading is
    /// compared with t.forward; a difference of 0.01 between unit vectors is about 0.57 degrees.
    /// </summary>
    static bool Facing(Transform t, Vector3 dir) { dir.y = 0; return (t.forward - dir.normalized).magnitude < 0.01f; }

    static GameObject Child(GameObject go, string name) { return GameObjectHelper.FindChildByName(go, name); }

    [Fact]
    public void Job13_ActorsFromLuaAreKeptByCampSyncedToLuaPickedByTouchAndRemoved()
    {
        ActorManager am = StartBattle();
        // Lua numbers come back as doubles, hence 1.0 and so on: the two soldiers get 1 and 2, the
        // dummy gets -10001, and a prefab path that does not load gives 0.
        object[] ids = Lua(@"local AM = luanet.import_type('ActorManager').Ins
            return AM:AddActor('Actor/Soldier', 7, 2, 0, 0, 1, 1, 0.5, 8, 120, 1, 1, true, false, 1, 1.2, 0, 0, 0, 50, 2),
                   AM:AddActor('Actor/Soldier', 9, 0, 0, 4, 2, 1, 0.5, 8, 120, 1, 1, true, false, 1, 1.2, 0, 0, 0, 50, 2),
                   AM:AddDummy(1, 0, 1, 0.5), AM:AddActor('Actor/Missing', 9, 0, 0, 0, 2, 1, 0.5, 8, 120, 1, 1, true, false, 1, 1.2, 0, 0, 0, 50, 2)");
        Assert.Equal(new object[] { 1.0, 2.0, -10001.0, 0.0 }, ids);
        GameObject hero = am.GetActor(1), mob = am.GetActor(2), dummy = am.GetActor(-10001);
        // Only the camp 2 soldier is listed; the failed add left nothing behind in that camp.
        Assert.Equal(new List<int> { 2 }, am.GetActorsByCamp(2));
        Assert.Equal(9, am.GetActorTypeId(2));
        // Two, though a dummy also exists: the count takes in the soldiers only.
        Assert.Equal(2, am.GetActorCount());
        Assert.Equal(new Vector3(1, 0.5f, 1), dummy.transform.position);
        // The heart point is expected 1.2 above the ground, checked to three decimals.
        Assert.Equal(1.2f, Child(hero, "p_heart_point").transform.position.y, 3);
        // Actors are parented under the manager's own transform.
        Assert.Same(hero.transform.parent, am.transform);

        // positions reach Lua every POSITION_SYNC_FRAMES Lua ticks
        for (int i = 0; i < 30 && !(bool)Lua("return actorPositions[2] ~= nil")[0]; i++) Engine.Step(DT);
        // The loop above waits until Lua holds the second actor's entry, giving up after 30
        // frames, one second; by then the hero's x of 2 and the monster's z of 4 have arrived.
        Assert.Equal(new object[] { 2.0, 4.0 }, Lua("return actorPositions[1].x, actorPositions[2].z"));

        // a touch on the monster's body collider names it to Lua, once per press
        Vector3 screen = Camera.main.WorldToScreenPoint(mob.transform.position + Vector3.up);
        // The screen point is taken one unit above the monster's feet, so the touch lands on its
        // body collider rather than the ground.
        Engine.SetTouches(new Touch(0, new Vector2(screen.x, screen.y), TouchPhase.Began));
        Steps(3);
        Assert.Equal(new object[] { "TouchMonster", 1.0, 2.0, 0.0 }, Lua("return lastEvent.name, eventCounts.TouchMonster, lastEvent.args[1], lastEvent.args[2]"));
        // Clearing the touches ends the press before the replay part.
        Engine.SetTouches();

        // replay: walking leaves the position to the record; then death, removal (a removed dummy is reused under a new id)
        GameMode.SetRecordMode(false);
        hero.GetComponent<ActorControl>().SetWalkEnable(true);
        hero.GetComponent<ActorControl>().StartWalk(new Vector3(9, 0, 9));
        Steps(3);
        // Three frames of walking toward (9,0,9) leave the hero at its spawn (2,0,0): in replay
        // mode only SetActorPosInReplayMode moves it.
        Assert.Equal(new Vector3(2, 0, 0), hero.transform.position);
        am.SetActorPosInReplayMode(1, 5, 0, 5);
        Assert.Equal(new Vector3(5, 0, 5), hero.transform.position);
        am.ActorDie(1);
        Assert.False(hero.GetComponent<ActorAttr>().alive);
        Assert.False(Child(hero, "GROUND").activeSelf);
        // Death also turns off navigation walking and hides the ground marker.
        Assert.False(hero.GetComponent<ActorControl>().GetNavWalkEnable());
        am.DestroyActor(-10001);
        Assert.Null(am.GetActor(-10001));
        Assert.Equal(-10002, am.AddDummy(0, 0, 0, 0));
        Assert.Same(dummy, am.GetActor(-10002));
        am.DestroyActor(2);
        // Removal is expected only after a frame has run, hence the step before the null check.
        Engine.Step(DT);
        Assert.True(mob == null);
        // The count of 1 is the dead hero, which stays counted, while the new dummy is not.
        Assert.Equal(1, am.GetActorCount());
    }

    [Fact]
    public void Job14_ActorWalksFreezesAimsFollowsBindingZoomsHidesAndPlaysPoses()
    {
        ActorManager am = StartBattle();
        int heroId = Add(am, 1, 0, 0), mobId = Add(am, 2, 0, 8);
        GameObject hero = am.GetActor(heroId);
        ActorControl ctrl = hero.GetComponent<ActorControl>();
        Animator anim = ctrl.GetAnimator();

        ctrl.SetWalkEnable(true);
        ctrl.SetRunSpeed(3);
        ctrl.SetRunAnimSpeed(1.5f);
        Lua("luanet.import_type('ActorManager').Ins:GetActor(" + heroId + "):GetComponent('ActorControl'):StartWalk(luanet.import_type('UnityEngine.Vector3')(3, 0, 0))");
        // Walking was enabled first; the walk is started through Lua with a Vector3 built there,
        // and the animator is expected at speed parameter 1 and playback speed 2.
        Assert.Equal(1, anim.GetInteger("speed"));
        Assert.Equal(2f, anim.speed);
        Steps(15);
        // 15 frames are 0.5 s; at run speed 3 that is 1.5 units, and the range allows 0.2 either
        // way.
        Assert.InRange(hero.transform.position.x, 1.3f, 1.7f);
        ctrl.SetFrozenByShowTime(true);
        float x = hero.transform.position.x;
        Steps(10);
        // Exact equality: while frozen by show time the hero moves not even a fraction of a unit.
        Assert.Equal(x, hero.transform.position.x);
        ctrl.SetFrozenByShowTime(false);
        Steps(30);
        // 30 more frames could cover 3 units, more than the 1.5 left, so the hero is expected to
        // stop exactly on the target x of 3, not past it.
        Assert.Equal(3f, hero.transform.position.x, 3);
        ctrl.StopWalk();
        Assert.False(ctrl.IsWalking());
        Assert.Equal(0, anim.GetInteger("speed"));

        // aiming: the weapon turns to the target's hit point, the aim layer weighs the elevation
        ctrl.SetSpellTarget(mobId, "p_eye", "p_hit", 1, -10, 30);
        // One frame lets the aim at the monster's hit point take effect before the weapon is
        // checked.
        Engine.Step(DT);
        Transform weapon = Child(hero, "p_main").transform;
        Vector3 to = Child(am.GetActor(mobId), "p_hit").transform.position - weapon.position;
        Assert.True(Facing(weapon, to));
        float elevation = Mathf.Asin((to - new Vector3(0, 0.5f, 0)).normalized.y) * Mathf.Rad2Deg;
        // The elevation is measured from a point 0.5 above the weapon and the layer weight is
        // expected as (elevation + 10) / 30, so -10 degrees weighs 0, 20 weighs 1 and 5 weighs
        // 0.5.
        Assert.Equal((elevation + 10) / 30, anim.GetLayerWeight(1), 3);
        ctrl.ClearSpellTarget();

        // bound to a lift, the actor moves with it
        GameObject lift = new GameObject("Lift");
        ctrl.SetPositionBinding(true, "Lift");
        lift.transform.position = new Vector3(0, 2, 1);
        Engine.Step(DT);
        // The lift was made at the origin, so moving it by (0,2,1) is expected to carry the hero
        // from (3,0,0) to (3,2,1) within one frame.
        Assert.True((hero.transform.position - new Vector3(3, 2, 1)).magnitude < 1e-4f);
        ctrl.SetPositionBinding(false, "Lift");

        ctrl.ZoomInOut(true);
        Assert.True(Child(hero, "BODYROOT").GetComponent<Animation>().IsPlaying("Actor_Show_Begin"));
        ctrl.SetRenderVisible(false);
        Assert.False(Child(hero, "BODY").GetComponent<MeshRenderer>().enabled);
        // SetRenderVisible only turns the body's renderer off; SetVisible deactivates the body and
        // ground objects themselves.
        ctrl.SetVisible(false);
        Assert.False(Child(hero, "BODY").activeSelf);
        Assert.False(Child(hero, "GROUND").activeSelf);

        // poses from Lua: the pose plays, the actor turns to the target, the sequence comes back
        Assert.Equal(1.0, Lua("return luanet.import_type('SpellAction').PlayPose(" + mobId + ", 'attack', false, " + heroId + ", 1.5, false)")[0]);
        GameObject mob = am.GetActor(mobId);
        Animator mobAnim = Anim(am, mobId);
        Assert.True(mobAnim.GetCurrentAnimatorStateInfo(0).IsName("attack"));
        Assert.Equal(1.5f, mobAnim.speed);
        // The monster's weapon is expected to face the hero, the target id passed to PlayPose.
        Vector3 back = hero.transform.position - Child(mob, "p_main").transform.position;
        Assert.True(Facing(Child(mob, "p_main").transform, back));
        PoseHelper.EnterDazed(mobId);
        Assert.True(mobAnim.GetBool("dazed"));
        // The dazed flag is set at once; the animator reaches the dazed state within five frames.
        Steps(5);
        Assert.True(mobAnim.GetCurrentAnimatorStateInfo(0).IsName("dazed"));
        // Idle puts the animator speed, 1.5 for the attack, back to 1.
        PoseHelper.Idle(mobId, "test");
        Assert.Equal(1f, mobAnim.speed);
        // The test data's clips are one second long.
        Assert.True(AnimationUtils.Play(Child(mob, "BODY"), "die2"));
        Assert.Equal(1f, AnimationUtils.GetCurrentAnimatorLength(Child(mob, "BODY")));
        Assert.Equal(1f, AnimationUtils.GetAnimationLength(Child(mob, "BODYROOT"), "Actor_Show_End"));
    }

    [Fact]
    public void BattleRecordIsWrittenAtTheEndAndProtosReadBack()
    {
        ActorManager am = StartBattle();
        // BattlePrepare starts a new, empty record.
        Eventer.Fire("BattlePrepare");
        int id = Add(am, 1, 2, 0);
        // Waits at most a second for the first sync frame; after the hero is moved to x 4 the next
        // wait lets frames 2 and 3 go by.
        for (int i = 0; i < 30 && am.syncFrame < 1; i++) Engine.Step(DT);
        am.GetActor(id).transform.position = new Vector3(4, 0, 0);
        for (int i = 0; i < 30 && am.syncFrame < 3; i++) Engine.Step(DT);
        Lua("luanet.import_type('ActorManager').Ins:SyncCheckFrame('hp 10', 3, 1)");
        am.SyncCheckFrame("hp 9", 4, 0);
        Eventer.Fire("GamePlayMissionComplete");
        am.WriteCheckLog();

        string[] log = File.ReadAllLines(Path.Combine(DirDefine.DBGLOG_DIR, "BattleLog.txt"));
        // Each line is the sync frame, the actor id and the position in Vector3's one-decimal
        // format; sync frames 2 and 3 add no line.
        Assert.Equal(new[] { "0 1 (2.0, 0.0, 0.0)", "1 1 (4.0, 0.0, 0.0)" }, log);
        // A check entry is the frame, a dot, the third argument, then the text: SyncCheckFrame('hp
        // 10', 3, 1) gives 3.1 and ('hp 9', 4, 0) gives 4.0.
        Assert.Equal(new[] { "3.1 hp 10", "4.0 hp 9" }, File.ReadAllLines(Path.Combine(DirDefine.DBGLOG_DIR, "CheckLog.txt")));

        am.WriteProto("battle.proto", new byte[] { 1, 2, 3 });
        Assert.Equal(new byte[] { 1, 2, 3 }, am.ReadProto("battle.proto"));
        // A name never written reads back as null.
        Assert.Null(am.ReadProto("other.proto"));

        // a new battle starts an empty record; without the debug flag nothing is kept or written
        Eventer.Fire("BattlePrepare");
        ActorManager.DEBUG_WRITE_BATTLE_RECORD = false;
        am.SyncCheckFrame("hp 8", 5, 0);
        // With the flag off the check frame is not kept, and the record was emptied by the
        // BattlePrepare above.
        Assert.Empty(am.checkFrames);
        Eventer.Fire("GamePlayMissionFailed");
        // The failed mission writes nothing, so BattleLog.txt still holds the earlier lines.
        Assert.Equal(log, File.ReadAllLines(Path.Combine(DirDefine.DBGLOG_DIR, "BattleLog.txt")));
    }

    [Fact]
    public void BattleStatesCannotLeaveTheOverStateUntilANewBattle()
    {
        ActorManager am = StartBattle();
        int heroId = Add(am, 1, 0, 0);
        Transform weapon = Child(am.GetActor(heroId), "p_main").transform;
        Eventer.Fire("EnterBattleState");
        Assert.Equal(ActorManager.BS_BATTLE, am.GetBattleState());
        // A quarter turn off its rest, so that easing back after leaving battle can be seen.
        weapon.localRotation = Quaternion.Euler(0, 90, 0);
        Eventer.Fire("LeaveBattleState");
        Assert.Equal(ActorManager.BS_IDLE, am.GetBattleState());
        Steps(20); // the hero's weapon eases back to rest
        // Within 0.5 degrees of rest after 20 frames, two thirds of a second.
        Assert.True(Quaternion.Angle(Quaternion.identity, weapon.localRotation) < 0.5f);

        foreach (string end in new[] { "PrepareVictory", "GamePlayMissionFailed", "GamePlayTimeOut", "GamePlayMissionComplete" })
        {
            // A new battle before each end event, since once over nothing else leaves that state.
            am.EnterBattle();
            Eventer.Fire("EnterBattleState");
            Eventer.Fire(end);
            // None of these three events moves the state away from over.
            foreach (string other in new[] { "EnterBattleState", "LeaveBattleState", "HerosPrepareBattle" })
            {
                Eventer.Fire(other);
                Assert.Equal(ActorManager.BS_OVER, am.GetBattleState());
            }
        }
        // Only a new battle lets HerosPrepareBattle set the idle state again.
        am.EnterBattle();
        Eventer.Fire("HerosPrepareBattle");
        Assert.Equal(ActorManager.BS_IDLE, am.GetBattleState());
    }

    [Fact]
    public void FollowPointIsTheLeadHeroWhenIdleAndTheLiveGroupAroundItInBattle()
    {
        ActorManager am = StartBattle();
        // Sequence 1 leads from (4,0,0); the second hero is at the origin, one monster at (6,0,2)
        // and another far off at x 50.
        int lead = Add(am, 1, 4, 0, 1), second = Add(am, 1, 0, 0, 2);
        Add(am, 2, 6, 2);
        Add(am, 2, 50, 0);
        Eventer.Fire("HerosPrepareBattle");
        Assert.Same(am.GetActor(lead), am.GetFollowActor());
        // Before battle the follow point is the lead hero's own position.
        Assert.Equal(new Vector3(4, 0, 0), am.GetFollowPoint(5));
        Eventer.Fire("EnterBattleState");
        // In battle the far monster, 46 units from the lead, is left out of (3,0,1); the friend
        // centre (2,0,0) lies midway between the two heroes.
        Assert.Equal(new Vector3(3, 0, 1), am.GetFollowPoint(5));
        Assert.Equal(new Vector3(2, 0, 0), am.GetFriendActorCenter());

        am.ActorDie(lead); // the next hero leads; the dead are left out of the group
        Assert.Same(am.GetActor(second), am.GetFollowActor());
        // Around the new lead at the origin the monster is about 6.32 away: radius 5 leaves it
        // out, giving (0,0,0), and radius 7 takes it in, giving (3,0,1).
        Assert.Equal(new Vector3(0, 0, 0), am.GetFollowPoint(5));
        Assert.Equal(new Vector3(3, 0, 1), am.GetFollowPoint(7));
        am.ActorDie(-10001); // a dummy cannot die
        am.ActorDie(second);
        // With no live hero there is no follow actor and the point falls back to zero.
        Assert.Null(am.GetFollowActor());
        Assert.Equal(Vector3.zero, am.GetFollowPoint(5));
    }

    [Fact]
    public void PoseSequenceGuardsResetIdleAndHurtIsSkippedWhileWalkingOrInIgnoreHurtStates()
    {
        ActorManager am = StartBattle();
        int id = Add(am, 1, 0, 0);
        ActorControl ctrl = am.GetActor(id).GetComponent<ActorControl>();
        Animator anim = Anim(am, id);

        // Pose sequence numbers start at 1 for this actor.
        int attack = SpellAction.PlayPose(id, "attack", false, 0, 1, false);
        Assert.Equal(1, attack);
        ctrl.StartWalk(new Vector3(5, 0, 0));
        // While walking, a plain hurt is not played and the current sequence 1 comes back.
        Assert.Equal(1, SpellAction.PlayPose(id, "hurt", false, 0, 1, false));
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("attack"));
        Assert.True(SpellAction.ResetIdle(id, attack)); // the blocked hurt did not take the actor
        // ResetIdle moved the sequence on to 2.
        Assert.Equal(2, ctrl.GetPoseSequence());
        // With the last argument true the hurt plays despite the walk and takes sequence 3.
        int hurt = SpellAction.PlayPose(id, "hurt", false, 0, 1, true);
        Assert.Equal(3, hurt);
        Assert.False(SpellAction.ResetIdle(id, attack)); // a newer pose owns the actor
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("hurt"));
        // An actor id that does not exist gives false here and -1 from PlayPose.
        Assert.False(SpellAction.ResetIdle(-5, hurt));
        Assert.Equal(-1, SpellAction.PlayPose(-5, "attack", false, 0, 1, false));

        ctrl.StopWalk();
        SpellAction.PlayPose(id, "skill", true, 0, 1, false); // fading into an IgnoreHurt state
        // The skill took sequence 4; a hurt during the fade into it is refused and returns 4.
        Assert.Equal(4, SpellAction.PlayPose(id, "hurt", true, 0, 1, false));
        Steps(10);
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("skill"));
        // Still refused once the skill state itself is reached.
        Assert.Equal(4, SpellAction.PlayPose(id, "hurt", true, 0, 1, false));
        Assert.True(SpellAction.ResetIdle(id, 4));
        Steps(10);
        // ResetIdle(4) moved the sequence to 5, so this hurt, now allowed, gets 6.
        Assert.Equal(6, SpellAction.PlayPose(id, "hurt", false, 0, 1, false));

        // dazes nest: the pose holds until every daze has left
        PoseHelper.EnterDazed(id);
        PoseHelper.EnterDazed(id);
        PoseHelper.LeaveDazed(id);
        Assert.True(anim.GetBool("dazed"));
        PoseHelper.LeaveDazed(id);
        Assert.False(anim.GetBool("dazed"));
    }
}
