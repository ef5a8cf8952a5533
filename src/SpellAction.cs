/*
 * Provides a static entry point for spell presentation. Callers pass actor ids and names of
 * resources, attach points and poses; each method resolves the ids through ActorManager and
 * forwards the objects to EntityEffectManager, JumpMgr, FxManager, LootDropMgr, PoseHelper or
 * AudioHelper. A missing actor ends most calls early with null, false or -1, and most of these log
 * a warning. PlayFlyPath reads its path from a LuaTable, and the time-scale methods read and write
 * Unity's global Time.timeScale.
 */
using UnityEngine;
using LuaInterface;
using System.Collections.Generic;


public static class SpellAction
{
	/// <summary>
	/// Returns null without a log when either actor is missing.
	/// </summary>
	public static BlinkTask Blink(int sourceId, int targetId, float timeLen = 0.1f, bool reverse = false)
	{
		GameObject source = ActorManager.Ins.GetActor(sourceId);
		GameObject target = ActorManager.Ins.GetActor(targetId);
		if( null == source || null == target )
		{
			
			return null;
		}
		return JumpMgr.Ins.PlayBlink(source, target, timeLen, reverse);
	}
	public static bool RemoveHitEffectTask(HitEffectTask t)
	{
		return JumpMgr.Ins.RemoveTask(t);
	}
	/// <summary>
	/// Both source and target actors are required.
	/// </summary>
	public static GameObject PlayFly(int casterId, int sourceId, string sourcePoint, int targetId, string targetPoint, string resource, float timeLen, float parabolaHeight, bool keepLookForward, float acceleration, float scale)
	{
		GameObject source = ActorManager.Ins.GetActor(sourceId);
		GameObject target = ActorManager.Ins.GetActor(targetId);
		if( null == source || null == target )
		{
			UnityEngine.Debug.LogWarning("null for PlayFly");
			return null;
		}
		// The caster is not checked, so a missing caster is passed on as null.
		GameObject caster = ActorManager.Ins.GetActor(casterId);
		return EntityEffectManager.Ins.PlayFlyEffect(caster, source, target, Vector3.zero, resource, sourcePoint, targetPoint, timeLen, parabolaHeight, keepLookForward, acceleration, scale);
	}
    /// <summary>
    /// There is no target actor, so the task uses the given point, which is snapped to the NavMesh,
    /// and no target attach point is used.
    /// </summary>
    public static GameObject PlayFlyToPos(int casterId, int sourceId, string sourcePoint, float x, float y, float z, string resource, float timeLen, float parabolaHeight, bool keepLookForward, float acceleration, float scale)
    {
        GameObject source = ActorManager.Ins.GetActor(sourceId);
        if (null == source)
        {
            UnityEngine.Debug.LogWarning("null for PlayFly");
            return null;
        }
        GameObject caster = ActorManager.Ins.GetActor(casterId);
        return EntityEffectManager.Ins.PlayFlyEffect(caster, source, null, new Vector3(x, y, z), resource, sourcePoint, string.Empty, timeLen, parabolaHeight, keepLookForward, acceleration, scale);
    }

    /// <summary>
    /// nodesConfig is a Lua array read from index 1. Each entry is either {actorId, pointName} or
    /// {x, y, z}. Entries with any other count, or naming an actor that does not exist, are
    /// skipped.
    /// </summary>
    public static GameObject PlayFlyPath(int casterId, LuaTable nodesConfig, string resource, float timeLen, float parabolaHeight, bool keepLookForward, float acceleration, float scale)
    {
        GameObject caster = ActorManager.Ins.GetActor(casterId);
        List<FlyPathNode> nodes = new List<FlyPathNode>();
        for (int i = 1; i <= nodesConfig.Values.Count; ++i)
        {
            LuaTable node = nodesConfig[i] as LuaTable;
            int count = node.Values.Count;
            if (count == 2)
            {
                // Lua numbers arrive as double and must be unboxed as double before narrowing. For
                // example, {7, "hand"} targets the "hand" joint of actor 7.
                int actorId = (int)((double)node[1]);
                GameObject actor = ActorManager.Ins.GetActor(actorId);
                if (null != actor)
                {
                    string point = node[2] as string;
                    nodes.Add(FlyPathNode.CreateByActor(actor, point));
                }
            }
            else if (count == 3)
            {
                // For example, {1.5, 0, 2} becomes a fixed node at (1.5, 0, 2).
                Vector3 position = new Vector3((float)((double)node[1]), (float)((double)node[2]), (float)((double)node[3]));
                nodes.Add(FlyPathNode.CreateByPosition(position));
            }
        }
        // If skipped entries leave fewer than two nodes, the spawned effect is destroyed and null
        // is returned.
        return EntityEffectManager.Ins.PlayFlyPathEffect(caster, nodes, resource, timeLen, parabolaHeight, keepLookForward, acceleration, scale);
    }

	public static GameObject PlayLine(int casterId, int sourceId, string sourcePoint, int targetId, string targetPoint, string resource, float scale)
	{
		GameObject source = ActorManager.Ins.GetActor(sourceId);
		GameObject target = ActorManager.Ins.GetActor(targetId);
		if( null == source || null == target )
		{
			UnityEngine.Debug.LogWarning("null for PlayLine");
			return null;
		}
		GameObject caster = ActorManager.Ins.GetActor(casterId);
		return EntityEffectManager.Ins.PlayLineffect(caster, source, target, resource, sourcePoint, targetPoint, scale);
	}
    /// <summary>
    /// Returns false when the effect is null or no fly-path task owns it.
    /// </summary>
    public static bool FinishFlyPath(GameObject effect, float timeLen)
    {
        if(null == effect)
        {
			UnityEngine.Debug.LogWarning("null for FinishFlyPath");
            return false;
        }
        return EntityEffectManager.Ins.FinishFlyPathEffect(effect, timeLen);
    }
    public static bool RemoveEntityEffect(GameObject effect)
    {
		if( null == effect )
		{
			UnityEngine.Debug.LogWarning("null for RemoveEntityEffect");
			return false;
		}
		return EntityEffectManager.Ins.Remove(effect);
    }

    /// <summary>
    /// Only the target must exist. The caster may be null and is passed through.
    /// </summary>
    public static GameObject PlayFx(int casterId, int targetObjectId, string resource, string attachPoint, int attachType, float mixedFxScale, float bodyScale, bool useScale, float externalScale = 1.0f, float spdFactor = 1.0f)
	{
		GameObject target = ActorManager.Ins.GetActor(targetObjectId);
		GameObject caster = ActorManager.Ins.GetActor(casterId);
		if( null == target )
		{
			return null;
		}

        return FxManager.Ins.PlayFx(caster, target, resource, attachPoint, attachType, mixedFxScale, bodyScale, useScale, externalScale, spdFactor);
	}
	public static bool RemoveFx(GameObject effect)
	{
        if (null == effect)
		{
			return false;
		}
		return FxManager.Ins.Remove(effect);
	}
	public static JumpTask Jump(int sourceId, float timeLen, float height)
	{
		GameObject source = ActorManager.Ins.GetActor(sourceId);
		if( null == source )
		{
			UnityEngine.Debug.LogWarning("null for Jump");
			return null;
		}
		return JumpMgr.Ins.PlayJump(source, timeLen, height);
	}
	public static DieFadeoutTask DieFadeout(int sourceId, float timeLen, float height)
	{
		GameObject source = ActorManager.Ins.GetActor(sourceId);
		if( null == source )
		{
			UnityEngine.Debug.LogWarning("null for DieFadeout");
			return null;
		}
		return JumpMgr.Ins.PlayDieFadeout(source, timeLen, height);
	}
	/// <summary>
	/// The actor found by targetId is passed to PlayHitback first, and the one found by sourceId
	/// second.
	/// </summary>
	public static HitBackTask HitBack(int targetId, int sourceId, float dir, float timeLen, float initSpeed, float accelarateSpeed)
	{
		GameObject source = ActorManager.Ins.GetActor(targetId);
		GameObject target = ActorManager.Ins.GetActor(sourceId);
		if( null == target || null == source )
		{
			UnityEngine.Debug.LogWarning("null for HitBack");
			return null;
		}
		return JumpMgr.Ins.PlayHitback(source, target, dir, timeLen, initSpeed, accelarateSpeed);
	}
	public static void LootDrop(string iconResource, Color qualityColor, float stayPending, int killerId, int sourceId, string sourcePoint,string resource, string fx)
	{
		GameObject source = ActorManager.Ins.GetActor(sourceId);
		if( null == source )
		{
			UnityEngine.Debug.LogWarning(string.Format("source[{0}] null for LootDrop", sourceId));
			return;
		}
		// A killerId of 0 or less sends null as the target.
		GameObject target = killerId>0 ? ActorManager.Ins.GetActor(killerId) : null;
		LootDropMgr.Ins.DropLoot(iconResource, qualityColor, stayPending, target, source, sourcePoint, resource, fx);
	}
	/// <summary>
	/// Returns the actor's pose sequence after the pose starts, or -1 when the actor or its
	/// ActorControl is missing. rotateToTarget is an actor id, and values of 0 or less skip
	/// turning.
	/// </summary>
	public static int PlayPose(int sourceId, string aniName, bool crossFade, int rotateToTarget, float spdFactor, bool forceHurt)
	{
		GameObject source = ActorManager.Ins.GetActor(sourceId);
		if( null == source )
		{
			UnityEngine.Debug.LogWarning("null for PlayPose");
			return -1;
		}
        PoseHelper.Play(source, aniName, "PlayPose",crossFade, spdFactor,forceHurt);

		if( rotateToTarget>0 )
		{
			LookAt(sourceId, rotateToTarget);
		}
		ActorControl actorControl = source.GetComponent<ActorControl>();
		if( null!=actorControl )
		{
			return actorControl.GetPoseSequence();
		}
		return -1;
	}
	public static void LookAt(int sourceId, int targetId)
	{
		GameObject source = ActorManager.Ins.GetActor(sourceId);
		GameObject target = ActorManager.Ins.GetActor(targetId);
		if( null == source )
		{
			UnityEngine.Debug.LogWarning("null for LookAt source");
			return;
		}
		if( null == target )
		{
			UnityEngine.Debug.LogWarning("null for LookAt target");
			return;
		}
		if( source!=target )
		{
			ActorControl actorControl = source.GetComponent<ActorControl>();
			if( actorControl )
			{
				actorControl.LookAtTarget(target);
			}
		}
	}
	/// <summary>
	/// Plays "fidle" only when the actor's current pose sequence is not above spellPoseSequence,
	/// such as a value returned earlier by PlayPose. Otherwise it plays nothing and returns false.
	/// </summary>
	public static bool ResetIdle(int actorId, int spellPoseSequence)
	{
		GameObject actor = ActorManager.Ins.GetActor(actorId);
		if( null == actor )
		{
			UnityEngine.Debug.LogWarning("null for ResetIdle");
			return false;
		}
		ActorControl ac = actor.GetComponent<ActorControl>();
		if( null != ac && ac.GetPoseSequence()<= spellPoseSequence )
		{
			PoseHelper.Play(actor, "fidle","Spell Reset",true);
			return true;
		}
		return false;
	}

	public static void PlaySound(string sound)
	{
		AudioHelper.PlayOneShot(sound, true);
	}
	/// <summary>
	/// Without an actor, it falls back to PlaySound, which always passes true and ignores
	/// important.
	/// </summary>
	public static void PlayActorSound(int casterId, string sound, bool important)
	{
		GameObject actor = ActorManager.Ins.GetActor(casterId);
		if( null == actor )
		{
			UnityEngine.Debug.LogWarning("PlayActorSound from null actor: " + sound);
			PlaySound(sound);
		}
		else
		{
			AudioHelper.PlayOneShotFromActor(actor, sound, important);
		}
	}
	public static void PlayBornSound(string sound)
	{
		AudioHelper.PlayOneShot(sound, true);
	}


	/// <summary>
	/// Global setting: it also scales Time.deltaTime, which drives every effect task's progress.
	/// </summary>
	public static void SetTimeScale(float timeScale)
	{
		UnityEngine.Time.timeScale = timeScale;
	}

	public static float GetTimeScale()
	{
		return UnityEngine.Time.timeScale;
	}


}
