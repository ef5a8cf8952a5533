// Jobs 15 (spell effects), 16 (hit movement), 22 (time scale) and the rules they rest on; prefabs in tests/Data/Fx.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class SpellEffectJobsTests : IDisposable
{
    /// <summary>
    /// Every test moves time only through Steps, so elapsed time is n × 0.0625 s; an effect also
    /// counts the frame it was spawned in, so Steps(7) after spawning puts it at 8 × 0.0625 = 0.5
    /// s.
    /// </summary>
    const float Dt = 0.0625f; // 1/16: sums of steps are exact

    // Fresh scene in development mode (Lua from StreamingAssets), the test prefabs under Resources/Fx, one frame run.
    static void Start()
    {
        TestEnv.FreshEngine("j6b");
        // The prefabs go in before the scene is built, so the 'Fx/...' names used by every test
        // resolve under Resources.
        TestEnv.CopyDir(Path.Combine(TestEnv.DataDir, "Fx"), Path.Combine(Application.dataPath, "Resources", "Fx"));
        TestEnv.BuildDevScene(Dt);
    }

    /// <summary>
    /// xUnit makes a new instance for each test and calls Dispose after it, so every test begins
    /// with Start and leaves nothing behind for the next.
    /// </summary>
    public void Dispose() { TestEnv.Cleanup(); }

    static object[] Lua(string code)
    {
        // The preamble declares AM, SA and an Add that passes the same arguments as Actor below,
        // with scale defaulting to 1; AM and SA are local to each call, while globals such as hero
        // and foe set by a snippet stay readable from later DoString calls.
        return LuaManager.Ins.DoString("local AM = luanet.import_type('ActorManager').Ins\nlocal SA = luanet.import_type('SpellAction')\n"
            + "local function Add(x, z, scale) return AM:AddActor('Fx/Hero', 1, x, 0, z, 1, scale or 1, 0.5, 8, 120, 1, 1, false, false, 0, 1, 0, 0, 0, 50, 2) end\n" + code);
    }

    static int Actor(float x, float z, float scale = 1f)
    {
        // Returns the new actor's id; the scale parameter is passed as the seventh argument, and
        // the other arguments are the same in every call.
        return ActorManager.Ins.AddActor("Fx/Hero", 1, x, 0, z, 1, scale, 0.5f, 8, 120, 1, 1, false, false, 0, 1, 0, 0, 0, 50, 2);
    }

    static GameObject Go(int id) { return ActorManager.Ins.GetActor(id); }
    static Transform Point(int id, string name) { return GameObjectHelper.FindChildByName(Go(id), name).transform; }
    /// <summary>
    /// The hop and sink checks read this child's local height.
    /// </summary>
    static Transform Body(int id) { return Go(id).transform.Find("BODYROOT/BODY"); }

    /// <summary>
    /// Time only ever advances by whole fixed frames, never by a partial one.
    /// </summary>
    static void Steps(int n) { for (int i = 0; i < n; i++) Engine.Step(Dt); }

    static void Near(Vector3 want, Vector3 have, float tol = 0.01f)
    {
        // Compares by distance rather than per axis, so tol bounds the whole offset; the message
        // prints both vectors when it fails.
        Assert.True((want - have).magnitude < tol, "want " + want + " have " + have);
    }

    [Fact]
    public void Job15_SpellEffectsSpawnAttachFlyAndGoFromLua()
    {
        Start();
        object[] r = Lua(@"hero = Add(0, 0)
            foe = Add(6, 0, 1.5)
            local spark = SA.PlayFx(hero, foe, 'Fx/Spark', 'p_hit', 1, 2, 1, true, 1.5, 2)
            local bolt = SA.PlayFly(hero, hero, 'p_hit', foe, 'p_hit', 'Fx/Bolt', 0.5, 0, true, 0, 1)
            local line = SA.PlayLine(hero, hero, 'p_hit', foe, 'p_hit', 'Fx/Line', 1)
            local path = SA.PlayFlyPath(hero, {{hero, 'p_hit'}, {3, 1, 4}, {1, 2, 3, 4}, {foe, ''}}, 'Fx/Bolt', 0.5, 0, false, 0, 1)
            assert(SA.PlayFx(hero, hero, 'Fx/Spark', '', 1, 1, 1, true) ~= nil) -- scale and speed left out
            return spark, bolt, line, path");
        GameObject spark = (GameObject)r[0], bolt = (GameObject)r[1], line = (GameObject)r[2], path = (GameObject)r[3];
        // Lua numbers come back as double, so the id is unboxed as double before the cast to int.
        int foe = (int)(double)LuaManager.Ins.DoString("return foe")[0];

        // attached to the foe's point, world size 2 x 1.5 = 3 on a body scaled 1.5, particles and animators sped up
        Assert.Same(Point(foe, "p_hit"), spark.transform.parent);
        Assert.Equal("EffectObject", spark.tag);
        Near(Vector3.zero, spark.transform.localPosition);
        Assert.Equal(2f, spark.transform.localScale.x, 3);
        // The root and the Glow child carry different start sizes, so each particle system under
        // the effect is checked on its own.
        Assert.Equal(6f, spark.GetComponent<ParticleSystem>().startSize, 3);
        Assert.Equal(3f, spark.transform.Find("Glow").GetComponent<ParticleSystem>().startSize, 3);
        // The speed argument 2 shows up both as the Glow Animator speed and as the root's
        // playbackSpeed.
        Assert.Equal(2f, spark.transform.Find("Glow").GetComponent<Animator>().speed, 3);
        Assert.Equal(2f, spark.GetComponent<ParticleSystem>().playbackSpeed, 3);

        Vector3 target = Point(foe, "p_hit").position;
        // The hero's point is at height 1 (the line's start below), so on the foe scaled 1.5 it
        // lands at 1 × 1.5 = 1.5, six units out along x.
        Near(new Vector3(6f, 1.5f, 0f), target);
        Assert.Same(SpellManager.Ins.transform, bolt.transform.parent);
        // The bolt has already had its spawn frame: 6 units in 0.5 s over 1/16 s gives about 0.75
        // along x, hence the bound from 0 to 1.
        Assert.True(bolt.transform.position.x > 0f && bolt.transform.position.x < 1f);
        LineRenderer lr = line.GetComponent<LineRenderer>();
        // The line runs from the hero's point at (0, 1, 0) to the foe's point.
        Near(new Vector3(0f, 1f, 0f), lr.GetPosition(0));
        Near(target, lr.GetPosition(1));

        Steps(12);
        // Twelve steps plus the spawn frame make 0.8125 s, past the bolt's 0.5 s, so it rests on
        // the target.
        Near(target, bolt.transform.position);
        Assert.True(path.transform.position.x > 3f && path.transform.position.z > 0.5f); // past the fixed node, on to the foe
        Go(foe).transform.position = new Vector3(6f, 0f, 2f);
        Steps(1);
        // One step after the foe moves, the far end of the line is at the point's new place, still
        // at height 1.5.
        Near(new Vector3(6f, 1.5f, 2f), lr.GetPosition(1));

        // The objects are passed as chunk arguments (...), so the removals act on the very
        // GameObjects returned above.
        r = LuaManager.Ins.GetLuaState().LoadString("local SA = luanet.import_type('SpellAction') local s, b, p = ... "
            + "return SA.RemoveFx(s), SA.RemoveFx(s), SA.RemoveEntityEffect(b), SA.FinishFlyPath(p, 0.2)", "t").Call(spark, bolt, path);
        // The second RemoveFx on the same spark reports false, so a removal takes effect only
        // once.
        Assert.Equal(new object[] { true, false, true, true }, r);
        Steps(5);
        // Destroyed objects compare equal to null through UnityEngine.Object's == operator, which
        // is how the removals are checked.
        Assert.True(spark == null && bolt == null);
        // The path's last node is the foe with an empty point name, so it ends on the foe's root
        // at (6, 0, 2) rather than on the raised point; five steps are 0.3125 s, past the 0.2 s
        // finish.
        Near(new Vector3(6f, 0f, 2f), path.transform.position); // finishing flies on to the foe where it is now
    }

    [Fact]
    public void FlyPathSharesTimeByLengthAndFinishFliesStraightToTheLastNode()
    {
        Start();
        int foe = Actor(3, 1);
        EntityEffectManager m = EntityEffectManager.Ins;
        // The last node follows the actor; with the foe at (3, 0, 1) the sections are 3 and 1
        // long, four in all over the 1 s duration.
        List<FlyPathNode> nodes = new List<FlyPathNode> { FlyPathNode.CreateByPosition(Vector3.zero), FlyPathNode.CreateByPosition(new Vector3(3, 0, 0)), FlyPathNode.CreateByActor(Go(foe), "") };
        GameObject eff = m.PlayFlyPathEffect(null, nodes, "Fx/Bolt", 1f, 0f, false, 0f, 1f);
        // sections of 3 and 1 share the second: 0.75 s then 0.25 s; spawning runs the first frame
        Steps(7); // t = 0.5
        // At 0.5 s the effect is 0.5 / 0.75 of the way along the 3-unit first section, which is x
        // = 2.
        Near(new Vector3(2f, 0f, 0f), eff.transform.position);
        Steps(6); // t = 0.875
        // At 0.875 s it is 0.125 / 0.25 into the 1-unit second section, so half way to the foe.
        Near(new Vector3(3f, 0f, 0.5f), eff.transform.position);
        Steps(5);
        // Eighteen frames would be 1.1875 s, but the position is the one at 0.9375 s: z = (0.9375
        // − 0.75) / 0.25 = 0.75, so it does not snap onto the last node.
        Near(new Vector3(3f, 0f, 0.75f), eff.transform.position); // at the end: left where it was at t = 0.9375

        // finishing from there: straight on to the actor node where it now stands
        Go(foe).transform.position = new Vector3(5f, 0f, 1f);
        Assert.True(SpellAction.FinishFlyPath(eff, 0.5f));
        Steps(10);
        // Ten steps are 0.625 s, past the 0.5 s given, so it rests on the foe's new place.
        Near(new Vector3(5f, 0f, 1f), eff.transform.position);

        // a fly effect is no path; a path needs two nodes (the effect made for it is destroyed)
        int hero = Actor(0, 0);
        GameObject bolt = SpellAction.PlayFly(hero, hero, "", foe, "", "Fx/Bolt", 1f, 0f, false, 0f, 1f);
        // A plain fly effect is not a path, so FinishFlyPath refuses it, and it refuses null as
        // well.
        Assert.False(SpellAction.FinishFlyPath(bolt, 1f));
        Assert.False(SpellAction.FinishFlyPath(null, 1f));
        int before = SpellManager.Ins.transform.childCount;
        // The hero id goes in as a double because it becomes a Lua number; of the three nodes,
        // only the first names a live actor.
        object[] r = LuaManager.Ins.GetLuaState().LoadString("local SA = luanet.import_type('SpellAction') local hero = ... "
            + "return SA.PlayFlyPath(hero, {{hero, ''}, {99999, ''}, {5}}, 'Fx/Bolt', 1, 0, false, 0, 1)", "t").Call((double)hero);
        Assert.Null(r[0]);
        Steps(1);
        // After one step the spell root holds no more children than before the call, so nothing
        // spawned for the rejected path is left.
        Assert.Equal(before, SpellManager.Ins.transform.childCount);
        Assert.Null(m.PlayFlyPathEffect(null, nodes, "Fx/Missing", 1f, 0f, false, 0f, 1f));
    }

    [Fact]
    public void FlyArcsEasesAndTracksAMovingActorOrLandsOnAPoint()
    {
        Start();
        int hero = Actor(0, 0), foe = Actor(4, 0);
        // The 2 here is the arc height: at half time the bolt is 2 above the straight line to the
        // foe.
        GameObject arc = SpellAction.PlayFly(hero, hero, "", foe, "", "Fx/Bolt", 1f, 2f, true, 0f, 1f);
        GameObject eased = SpellAction.PlayFly(hero, hero, "", foe, "", "Fx/Bolt", 1f, 0f, false, 1f, 1f);
        GameObject toPos = SpellAction.PlayFlyToPos(hero, hero, "", 0f, 0f, -2f, "Fx/Bolt", 0.5f, 0f, false, 0f, 1f);
        // An unknown target id gives null.
        Assert.Null(SpellAction.PlayFly(hero, hero, "", 99999, "", "Fx/Bolt", 1f, 0f, false, 0f, 1f));
        Steps(7); // t = 0.5: half way, arc at its peak; eased (acceleration 1) at 0.375 of the way
        Near(new Vector3(2f, 2f, 0f), arc.transform.position);
        // With acceleration 1 the eased bolt has covered 1.5 of the 4 units at half time, behind
        // the linear bolt's 2.
        Near(new Vector3(1.5f, 0f, 0f), eased.transform.position);
        Assert.True(arc.transform.forward.x > 0.5f); // looking along its flight
        // The point target's 0.5 s is already used up, so that bolt sits on (0, 0, −2).
        Near(new Vector3(0f, 0f, -2f), toPos.transform.position);

        Go(foe).transform.position = new Vector3(4f, 0f, 3f);
        Steps(9);
        // Nine more frames bring the time to 1.0625 s, past 1 s, and the arc lands on the foe
        // where it now stands, so the flight tracked the move.
        Near(new Vector3(4f, 0f, 3f), arc.transform.position);
    }

    [Fact]
    public void FxPlacementScaleLayerAndRemovalRules()
    {
        Start();
        int hero = Actor(0, 0), foe = Actor(2, 0, 2f);
        // The hero is put on the shade layer so the caster's layer rule can be seen on the effect.
        Go(hero).layer = (int)LAYER_ID.Shade;
        // no such bone: on the target root; caster's layer since the target is on 0
        GameObject onRoot = SpellAction.PlayFx(hero, foe, "Fx/Spark", "nobone", 1, 1, 1, true);
        Assert.Same(Go(foe).transform, onRoot.transform.parent);
        // The Glow child has the same layer, so the layer is set on the effect's children too.
        Assert.Equal((int)LAYER_ID.Shade, onRoot.transform.Find("Glow").gameObject.layer);
        // The foe's root scale is 2, so a scale of 1 becomes a local 0.5, keeping a world size of
        // 1.
        Assert.Equal(0.5f, onRoot.transform.localScale.x, 3);
        // type 0: at the bone's pose under the spell root, left there
        GameObject placed = SpellAction.PlayFx(hero, foe, "Fx/Spark", "p_hit", 0, 3, 0.8f, false, 1.5f);
        Assert.Same(SpellManager.Ins.transform, placed.transform.parent);
        // Not parented, the effect takes the bone's world place: x = 2 and height 1 × 2 = 2 on the
        // foe.
        Near(new Vector3(2f, 2f, 0f), placed.transform.position);
        // 1.2 equals 0.8 × 1.5, the two scale arguments given.
        Assert.Equal(1.2f, placed.transform.lossyScale.x, 3);
        // type 2: the scale is set as is, not divided by the bone's
        GameObject unscaled = SpellAction.PlayFx(hero, foe, "Fx/Spark", "p_hit", 2, 3, 1, true);
        Assert.Equal(3f, unscaled.transform.localScale.x, 3);
        Go(foe).transform.position = new Vector3(5f, 0f, 0f);
        Steps(1);
        // The type 0 effect stays where it was placed while the foe moves away.
        Near(new Vector3(2f, 2f, 0f), placed.transform.position);
        // The root-attached effect moves with the foe.
        Near(new Vector3(5f, 0f, 0f), onRoot.transform.position);

        Assert.Null(SpellAction.PlayFx(hero, 99999, "Fx/Spark", "", 1, 1, 1, true));
        Assert.Null(SpellAction.PlayFx(hero, foe, "Fx/Missing", "", 1, 1, 1, true));
        // An unknown target, a missing prefab and an empty path each give null.
        Assert.Null(SpellAction.PlayFx(hero, foe, "", "", 1, 1, 1, true));
        GameObject stranger = new GameObject("stranger");
        // An object not made by these calls is refused by both removals and left alive.
        Assert.False(SpellAction.RemoveFx(stranger));
        Assert.False(SpellAction.RemoveEntityEffect(stranger));

        Eventer.Fire("BattleOver");
        Steps(1);
        // BattleOver removes the attached and placed effects after one frame, while the stranger
        // survives.
        Assert.True(onRoot == null && placed == null && unscaled == null);
        Assert.True(stranger != null);
    }

    [Fact]
    public void EntityEffectsFollowTheirCasterFreezeOutsideTheShadeAndClearOnBattleOver()
    {
        Start();
        int hero = Actor(0, 0), foe = Actor(4, 0), ally = Actor(0, 4);
        // the caster decides the layer, the source (where it flies from) whether it runs in the shade
        GameObject mine = SpellAction.PlayFly(hero, ally, "p_hit", foe, "", "Fx/Bolt", 1f, 0f, false, 0f, 1f);
        GameObject other = SpellAction.PlayFly(ally, hero, "p_hit", foe, "", "Fx/Bolt", 1f, 0f, false, 0f, 1f);

        GameObjectHelper.ChangeLayer(Go(hero), (int)LAYER_ID.Shade);
        // Syncing with the hero moves only the effects the hero cast, so mine follows to Shade and
        // other stays on 0.
        EntityEffectManager.Ins.SyncEffectsLayerWithCaster(Go(hero));
        Assert.Equal((int)LAYER_ID.Shade, mine.layer);
        Assert.Equal(0, other.layer);

        EntityEffectManager.Ins.SetShaded(true);
        Vector3 frozen = mine.transform.position, moving = other.transform.position;
        // mine's source, the ally, is not in the shade, so it freezes; other's source, the hero,
        // is, so it keeps moving.
        Steps(3);
        Assert.Equal(frozen, mine.transform.position);
        Assert.NotEqual(moving, other.transform.position);
        EntityEffectManager.Ins.SetShaded(false);
        // Leaving the shade puts mine back on layer 0 at once, before any step.
        Assert.Equal(0, mine.layer);
        Steps(1);
        Assert.NotEqual(frozen, mine.transform.position);

        Eventer.Fire("BattleOver");
        Steps(1);
        Assert.True(mine == null && other == null);
        // After the clear an unknown object is still refused.
        Assert.False(SpellAction.RemoveEntityEffect(new GameObject("x")));
    }

    [Fact]
    public void Job16_BodiesHopFadeGetKnockedBackAndDashFromLua()
    {
        Start();
        object[] r = Lua(@"hero = Add(0, 0) foe = Add(4, 0) ally = Add(0, 3)
            return SA.Jump(hero, 0.6, 1), SA.HitBack(foe, hero, 1, 0.5, 4, -8), SA.Blink(ally, hero, 0.3), SA.DieFadeout(ally, 1, -2), SA.Jump(99999, 1, 1)");
        Assert.True(r[0] is JumpTask && r[1] is HitBackTask && r[2] is BlinkTask && r[3] is DieFadeoutTask && r[4] == null);
        int hero = (int)(double)LuaManager.Ins.DoString("return hero")[0];
        // The test takes the ids as one apart, in creation order.
        int foe = hero + 1, ally = hero + 2;
        Steps(4); // t = 0.25
        // The height is sin(π t / 0.6)^0.25 × 1; at t = 0.25 that is sin 75° ≈ 0.966, which to the
        // quarter power is ≈ 0.991.
        Assert.Equal(Mathf.Pow(Mathf.Sin(0.25f / 0.6f * Mathf.PI), 0.25f), Body(hero).localPosition.y, 3);
        Near(new Vector3(4.75f, 0f, 0f), Go(foe).transform.position); // 4t - 4t²
        // Sinking at −2 per second for 0.25 s puts both the body and the GROUND child at −0.5.
        Assert.Equal(-0.5f, Body(ally).localPosition.y, 3);
        Assert.Equal(-0.5f, Go(ally).transform.Find("GROUND").localPosition.y, 3);
        Steps(8); // t = 0.75
        // 0.75 s is past the 0.6 s hop, so the body is back at 0.
        Assert.Equal(0f, Body(hero).localPosition.y, 3); // landed
        // 4 × 0.4375 − 4 × 0.4375² = 1.75 − 0.765625 = 0.984375, so the knock-back takes no frame
        // that would cross its 0.5 s end.
        Near(new Vector3(4.984375f, 0f, 0f), Go(foe).transform.position, 0.001f); // as at t = 0.4375, the last frame before 0.5
        // From z = 3, the dash toward the hero at z = 0 stops one unit short.
        Near(new Vector3(0f, 0f, 1f), Go(ally).transform.position); // stops at the two radii (0.5 + 0.5)
        // Still sinking at 0.75 s: −2 × 0.75 = −1.5.
        Assert.Equal(-1.5f, Body(ally).localPosition.y, 3);
    }

    [Fact]
    public void AHopOnAHoppingBodyCarriesOnFromItsHeight()
    {
        Start();
        int hero = Actor(0, 0);
        JumpTask first = SpellAction.Jump(hero, 1f, 1f);
        Steps(2);
        // After two frames, at t = 0.125, the body is at sin(π/8)^0.25 ≈ 0.787, above the 0.5
        // asked for.
        Assert.Null(SpellAction.Jump(hero, 1f, 0.5f)); // already above: absorbed, nothing changes
        Steps(1);
        Assert.Equal(Mathf.Pow(Mathf.Sin(3 * Dt * Mathf.PI), 0.25f), Body(hero).localPosition.y, 3);
        float y = Body(hero).localPosition.y;
        // Just before this, y ≈ sin(3π/16)^0.25 ≈ 0.863.
        Assert.Null(SpellAction.Jump(hero, 1f, 2f)); // higher: the new arc goes on from the present height
        Steps(1);
        // The new arc is y = 2 × sin(π t)^0.25, so the present height maps back to t =
        // asin((y/2)^4)/π ≈ 0.011, and one frame then adds 0.0625.
        float t = Mathf.Asin(Mathf.Pow(y / 2f, 4)) / Mathf.PI + Dt;
        Assert.Equal(Mathf.Pow(Mathf.Sin(t * Mathf.PI), 0.25f) * 2f, Body(hero).localPosition.y, 3);

        Assert.True(SpellAction.RemoveHitEffectTask(first));
        // A task can be removed only once; the second removal reports false.
        Assert.False(SpellAction.RemoveHitEffectTask(first));
        y = Body(hero).localPosition.y;
        Steps(2);
        Assert.Equal(y, Body(hero).localPosition.y); // removed: stops where it is
        Assert.NotNull(SpellAction.Jump(hero, 0.2f, 0.001f)); // a new hop, floor height 0.1
        Steps(1);
        // The new hop's 0.2 s duration and 0.1 floor height give sin(0.0625 / 0.2 × π)^0.25 × 0.1.
        Assert.Equal(Mathf.Pow(Mathf.Sin(Dt / 0.2f * Mathf.PI), 0.25f) * 0.1f, Body(hero).localPosition.y, 3);
    }

    [Fact]
    public void KnockBackAndDashRules()
    {
        Start();
        // The foe is 5 units from the hero along (0.6, 0.8), so the expected points are distances
        // along that line.
        int hero = Actor(0, 0), foe = Actor(3, 4), ally = Actor(0, -2);
        // a negative dir pulls toward the source along the line between them
        SpellAction.HitBack(foe, hero, -1f, 1f, 2f, 0f);
        Steps(4); // t = 0.25
        // Speed 2 for 0.25 s gives 0.5 toward the hero: (3, 4) − 0.5 × (0.6, 0.8) = (2.7, 3.6).
        Near(new Vector3(2.7f, 0f, 3.6f), Go(foe).transform.position);
        // a dash on the same body cancels the knock-back; reversed it ends beyond the target
        SpellAction.Blink(foe, hero, 0.2f, true);
        Steps(4);
        // The end is 1 unit past the hero on the same line, −1 × (0.6, 0.8); that 1 is the two
        // radii.
        Near(new Vector3(-0.6f, 0f, -0.8f), Go(foe).transform.position);
        // the target moves during the dash: the dash follows it, the stop keeps the first heading (+z)
        SpellAction.Blink(ally, hero, 0.5f);
        Steps(3);
        Go(hero).transform.position = new Vector3(4f, 0f, -2f);
        Steps(6);
        // The hero's new place (4, −2), less one unit along the first heading +z, gives (4, −3).
        Near(new Vector3(4f, 0f, -3f), Go(ally).transform.position);
        // both in one place: no direction, no move
        int twin = Actor(4, -2);
        SpellAction.HitBack(twin, hero, 1f, 0.5f, 4f, 0f);
        Steps(3);
        // The twin stands on the hero, so there is no direction to push along and it stays where
        // it is.
        Near(new Vector3(4f, 0f, -2f), Go(twin).transform.position);

        Assert.Null(SpellAction.HitBack(99999, hero, 1f, 1f, 1f, 0f));
        Assert.Null(SpellAction.Blink(hero, 99999));
        // Unknown ids give null for the knock-back, the dash and the fade.
        Assert.Null(SpellAction.DieFadeout(99999, 1f, 1f));
    }

    [Fact]
    public void FrozenBodiesWaitWhileShadedUnlessTheirMoveStartedInTheShade()
    {
        Start();
        int hero = Actor(0, 0), foe = Actor(4, 0);
        SpellAction.HitBack(foe, hero, 1f, 1f, 2f, 0f);
        JumpMgr.Ins.SetShaded(true);
        // Both actors are frozen, so the shading alone decides which moves wait.
        Go(foe).GetComponent<ActorControl>().SetFrozenByShowTime(true);
        Go(hero).GetComponent<ActorControl>().SetFrozenByShowTime(true);
        // The hop starts after shading is on, so it runs even though its body is frozen.
        SpellAction.Jump(hero, 1f, 1f);
        Vector3 at = Go(foe).transform.position;
        Steps(3);
        // The foe's knock-back began before the shade, so it waits.
        Assert.Equal(at, Go(foe).transform.position);
        Assert.True(Body(hero).localPosition.y > 0.5f); // begun in the shade: runs on
        JumpMgr.Ins.SetShaded(false);
        Steps(1);
        Assert.NotEqual(at, Go(foe).transform.position);
        Eventer.Fire("BattleOver");
        at = Go(foe).transform.position;
        Steps(2);
        // BattleOver stops the knock-back that is under way: the foe stays put afterwards.
        Assert.Equal(at, Go(foe).transform.position);
    }

    [Fact]
    public void Job22_TimeScaleSpeedsAndSlowsEffectsAndMoves()
    {
        Start();
        object[] r = Lua(@"hero = Add(0, 0) foe = Add(4, 0) ally = Add(0, 3)
            SA.SetTimeScale(2)
            local bolt = SA.PlayFly(hero, hero, '', foe, '', 'Fx/Bolt', 1, 0, false, 0, 1)
            SA.HitBack(ally, hero, 1, 2, 1, 0)
            return SA.GetTimeScale(), bolt");
        // Time.timeScale is global Unity state, so the finally block puts it back to 1 for later
        // tests even when an assert fails.
        try
        {
            Assert.Equal(2.0, r[0]);
            GameObject bolt = (GameObject)r[1];
            int ally = (int)(double)LuaManager.Ins.DoString("return ally")[0];
            Steps(1); // the spawn frame is the calling frame's, at the old scale: 1/16 + 2/16
            // The bolt covers 4 units in 1 s: 3/16 s × 4 = 0.75.
            Near(new Vector3(0.75f, 0f, 0f), bolt.transform.position);
            // The knock-back gets only the scaled step: 3 + 1 × 2/16 = 3.125.
            Near(new Vector3(0f, 0f, 3.125f), Go(ally).transform.position);
            Lua("SA.SetTimeScale(0)");
            Steps(3);
            // At scale 0, three steps move nothing.
            Near(new Vector3(0.75f, 0f, 0f), bolt.transform.position);
            Near(new Vector3(0f, 0f, 3.125f), Go(ally).transform.position);
            Lua("SA.SetTimeScale(0.5)");
            Steps(2);
            // At scale 0.5, two steps add 1/16 s: the bolt goes to 0.75 + 4/16 = 1, and the
            // knock-back to 3.125 + 1/16 = 3.1875.
            Near(new Vector3(1f, 0f, 0f), bolt.transform.position);
            Near(new Vector3(0f, 0f, 3.1875f), Go(ally).transform.position);
            Assert.Equal(0.5f, SpellAction.GetTimeScale());
        }
        finally { Time.timeScale = 1f; }
    }
}
