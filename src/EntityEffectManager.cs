/*
 * Runs the per-frame motion of spell visuals: projectiles flying to an actor or a point,
 * projectiles following a multi-node path, and line renderers stretched between two objects. The
 * manager's Play methods create the effect object through _initEffect, wrap it in a task and keep
 * that task only if its Init succeeds; otherwise they destroy the effect. Each frame the manager's
 * Update calls every task's Update, and tasks move by Time.deltaTime. The tasks share the shaded
 * flag, which decides which tasks advance. The BattleOver and GameShutdown messages destroy all
 * effects.
 */
using UnityEngine;
using System.Collections.Generic;

public class EntityEffectManager : MonoBehaviourX
{
	/// <summary>
	/// Set by the constructor, so Ins returns the last EntityEffectManager that was constructed.
	/// </summary>
	private static EntityEffectManager instance;
	private EntityEffectManager()
	{
		instance = this;
	}
    public static EntityEffectManager Ins
    {
		get
		{
			return instance;
		}
    }
	/// <summary>
	/// While true, Update advances only tasks whose source is on the Shade layer; Clear resets it
	/// to false.
	/// </summary>
	private bool shaded = false;
	/// <summary>
	/// All live effect tasks. Tasks are appended by the Play methods and leave the list only
	/// through Remove or Clear.
	/// </summary>
	private List<EntityEffectTaskBase> entityEffectTasks = new List<EntityEffectTaskBase>();
	// Use this for initialization
	void Start() 
	{
		// Both messages lead to Clear, so no effect outlives a battle or the game session.
		scope.Listen("BattleOver",new CALLBACK(Clear));
		scope.Listen("GameShutdown",new CALLBACK(Clear));
	}
	/// <summary>
	/// Turning shading on changes no layers here. Turning it off passes every task's effect with
	/// the Default layer id to ChangeFxLayer, and tasks with a null effect are skipped.
	/// </summary>
	public void SetShaded(bool var)
	{
		shaded = var;
		if( !shaded )
		{
			for(int i=entityEffectTasks.Count,j=0; j<i; ++j )
			{
				EntityEffectTaskBase battleEffectTaskBase = entityEffectTasks[j];
				if( null!=battleEffectTaskBase.effect )
				{
					GameObjectHelper.ChangeFxLayer(battleEffectTaskBase.effect, (int)LAYER_ID.Default);
				}
			}
		}
	}
	// Update is called once per frame
	public void Update()
	{
		// The count is read once before the loop, so a task added during a task's Update is not
		// run until the next frame.
		for(int i=entityEffectTasks.Count,j=0; j<i; ++j )
		{
			EntityEffectTaskBase battleEffectTaskBase = entityEffectTasks[j];
			if( shaded )
			{
				// A task with no source, such as a fly-path task, is also frozen while shaded,
				// because its source is null.
				if( null==battleEffectTaskBase.source || battleEffectTaskBase.source.layer != (int)LAYER_ID.Shade)
				{
					continue;
				}
			}
			battleEffectTaskBase.Update();
		}
	}

	/// <summary>
	/// For each task whose effCaster GameObjectHelper.IsContain matches against caster, the task's
	/// effect is given caster's current layer.
	/// </summary>
	public void SyncEffectsLayerWithCaster(GameObject caster)
	{
		for(int i=entityEffectTasks.Count,j=0; j<i; ++j )
		{
			EntityEffectTaskBase battleEffectTaskBase = entityEffectTasks[j];
			if( GameObjectHelper.IsContain(caster, battleEffectTaskBase.effCaster))
			{
				GameObjectHelper.ChangeFxLayer(battleEffectTaskBase.effect, caster.layer);
			}
		}
	}

    /// <summary>
    /// Finds the first fly-path task that owns this effect and switches it to its finishing glide.
    /// Returns false for a null effect or when no fly-path task owns it.
    /// </summary>
    public bool FinishFlyPathEffect(GameObject effect, float timeLen)
    {
        if (null == effect)
        {
            return false;
        }
        else
        {
            for (int i = entityEffectTasks.Count, j = 0; j < i; ++j)
            {
                EntityFlyPathEffectTask task = entityEffectTasks[j] as EntityFlyPathEffectTask;
                if (null != task && effect == entityEffectTasks[j].effect)
                {
                    task.Finish(timeLen);

                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Destroys the effect and drops the first task that owns it. It returns right after RemoveAt,
    /// so the cached count is never used on the shortened list.
    /// </summary>
    public bool Remove(GameObject effect)
	{
		if( null == effect )
		{
			return false;
		}
		for(int i=entityEffectTasks.Count,j=0; j<i; ++j )
		{
			if( effect == entityEffectTasks[j].effect )
			{
				Destroy(effect);
				entityEffectTasks.RemoveAt(j);
				return true;
			}
		}
		return false;
	}

    /// <summary>
    /// Resolves the attach points and spawns the prefab. srcObject and targetObject become the
    /// named children when found and otherwise stay the objects passed in. Returns null if the
    /// resource does not load as a GameObject or cannot be instantiated.
    /// </summary>
    private GameObject _initEffect(GameObject source, GameObject target, string sourcePoint, string targetPoint, string resource, float scale, out GameObject srcObject, out GameObject targetObject)
	{
		srcObject = source;
		targetObject = target;
		// The null check on the object comes first, so PlayFlyPathEffect can pass null point names
		// with null objects without their Length being read.
		if (null != source && sourcePoint.Length > 0)
		{
			GameObject objPoint = GameObjectHelper.FindChildByName(source, sourcePoint);
			if (objPoint != null)
			{
				srcObject = objPoint;
			}
		}
		if (null != target && targetPoint.Length > 0)
		{
			GameObject objPoint = GameObjectHelper.FindChildByName(target, targetPoint);
			if (objPoint != null)
			{
				targetObject = objPoint;
			}
		}

		// When this returns null, nothing has been instantiated, so callers have nothing to clean
		// up.
		GameObject prefab = ResourceMgr.Load(resource) as GameObject;
		if( null == prefab )
			return null;
		
		GameObject eff = GameObject.Instantiate(prefab) as GameObject;
		if( null == eff )
			return null;
		
		eff.tag = "EffectObject";
		// Every effect hangs under the SpellManager object, and scale is applied uniformly on all
		// three axes.
		eff.transform.parent = SpellManager.Ins.gameObject.transform;
		eff.transform.localScale = new Vector3(scale, scale, scale);

        // A spawned effect starts at the source point and takes that object's layer. Without a
        // source, it keeps the prefab's position and layer.
        if (null != srcObject)
        {
            eff.transform.position = srcObject.transform.position;
            GameObjectHelper.ChangeFxLayer(eff, srcObject.layer);
        }
		eff.SetActive(true);
		return eff;
    }

    public GameObject PlayFlyEffect(GameObject caster, GameObject source, GameObject target, Vector3 targetPosition, string resource, string sourcePoint, string targetPoint, float timeLen, float parabolaHeight, bool keepLookForward, float acceleration, float scale)
	{
		// Computed before _initEffect replaces target with its attach child, so the ActorControl
		// check is made on the object passed in. A null target or an object without ActorControl
		// counts as static.
		bool isStatic = null == target || null == target.GetComponent<ActorControl>();
		// The out arguments overwrite source and target, so Init receives the attach-point
		// objects.
		GameObject eff = _initEffect(source, target, sourcePoint, targetPoint, resource, scale, out source, out target);
        if (null == eff)
        {
            return null;
        }
		EntityFlyEffectTask effTask = new EntityFlyEffectTask();
		effTask.effect = eff;
        if (effTask.Init(caster, source, target, targetPosition, isStatic, timeLen, parabolaHeight, keepLookForward, acceleration))
        {
            entityEffectTasks.Add(effTask);
            return eff;
        }
        else
        {
            Destroy(eff);
        }
		return null;
	}

    public GameObject PlayFlyPathEffect(GameObject caster, List<FlyPathNode> nodes, string resource, float timeLen, float parabolaHeight, bool keepLookForward, float acceleration, float scale)
    {
        // No source or target is given, so the effect keeps the prefab's position until the task's
        // first Update places it on the path.
        GameObject src, trgt, eff = _initEffect(null, null, null, null, resource, scale, out src, out trgt);
        if (null == eff)
        {
            return null;
        }
        EntityFlyPathEffectTask effTask = new EntityFlyPathEffectTask();
        effTask.effect = eff;
        if (effTask.Init(caster, nodes, timeLen, parabolaHeight, keepLookForward, acceleration))
        {
            entityEffectTasks.Add(effTask);
            return eff;
        }
        else
        {
            Destroy(eff);
        }
        return null;
    }
    
    public GameObject PlayLineffect(GameObject caster, GameObject source, GameObject target, string resource, string sourcePoint, string targetPoint, float scale)
	{
		GameObject eff = _initEffect(source, target, sourcePoint, targetPoint, resource, scale, out source, out target);
        if (null == eff)
        {
            return null;
        }
        EntityEffectTaskBase effTask = null;
		effTask = new EntityLineEffectTask();
		effTask.effect = eff;
		// Init fails when the target is null or the prefab has no LineRenderer; the spawned object
		// is then destroyed.
		if( effTask.Init(caster, source, target))
		{
			entityEffectTasks.Add(effTask);
			return eff;
		}
		else
		{
			Destroy(eff);
		}
		return null;
	}



	/// <summary>
	/// Destroys every task's effect, empties the list and resets shading. After this, Update runs
	/// any new task regardless of layer.
	/// </summary>
	void Clear(object[] args)
	{
		for(int i=entityEffectTasks.Count,j=0; j<i; ++j )
		{
			if( null!= entityEffectTasks[j].effect )
			{
				Destroy(entityEffectTasks[j].effect);
			}
		}
		entityEffectTasks.Clear();
		shaded = false;
	}
}

#region EntityEffectTask -------------------------------------
/// <summary>
/// Holds the state the manager reads from every task: effCaster for layer syncing, source for the
/// shading filter, and effect for lookup and destruction. The base Update does nothing.
/// </summary>
public class EntityEffectTaskBase
{
	public GameObject effCaster;
	public GameObject source;
	protected GameObject target;
	public GameObject effect;
	protected float time;
    public EntityEffectTaskBase()
    {

    }
    /// <summary>
    /// Resets the elapsed time to zero, so a task's clock starts at Init.
    /// </summary>
    public virtual bool Init(GameObject _caster, GameObject _source, GameObject _target)
    {
        effCaster = _caster;
        source = _source;
		target = _target;
		time = 0f;
		return true;
    }
    public virtual void Update()
    {
    }
}

/// <summary>
/// Moves an effect from a fixed start position toward a target. The target is either an object,
/// optionally followed each frame, or a world point. The effect can be eased, lifted along an arc
/// and turned to face its direction of motion.
/// </summary>
public class EntityFlyEffectTask : EntityEffectTaskBase
{
    private Vector3 startPos;
    private Vector3 targetPos;
	private Transform transTarget;
	private bool staticTarget;
    private float timeLen;
    private float parabolaHeight;
    private bool keepLookForward;
    private float v0;
	private float acc;
    public EntityFlyEffectTask()
    {

    }
    /// <summary>
    /// The start position is captured once, so later movement of source does not affect the flight.
    /// </summary>
    public bool Init(GameObject caster, GameObject source, GameObject target, Vector3 targetPosition, bool _staticTarget, float _timeLen, float _parabolHeight, bool _keepLookForward, float _acc)
    {
        base.Init(caster, source, target);
        startPos = source.transform.position;
		if(null!=target)
		{
			transTarget = target.transform;
			targetPos = transTarget.position;
		}
		else
		{
			NavMeshHit hit;
			// A world point is snapped to the nearest NavMesh point within 5 units, and then the
			// requested y is added as a height offset. For example, (3, 1, 4) sampled to (3, 0.2,
			// 4) becomes (3, 1.2, 4). If no NavMesh point is found, the raw point is used.
			if (NavMesh.SamplePosition(targetPosition, out hit, 5.0f, NavMesh.AllAreas))
			{
				targetPos = hit.position;
                targetPos.y += targetPosition.y;
			}
			else
			{
				targetPos = targetPosition;
			}
		}
        staticTarget = _staticTarget;
        effect.transform.LookAt(targetPos);
        timeLen = _timeLen;
        parabolaHeight = _parabolHeight;
        keepLookForward = _keepLookForward;
        // Maps any input to the open range (-2, 2) through 4·atan(x)/π. An input of 1 gives 1, and
        // 0 gives 0.
        acc = 2 * Mathf.Atan(_acc) * 2 / Mathf.PI;
        // Chosen so the eased factor 0.5·acc·t² + v0·t equals exactly 1 at t = 1, and so its slope
        // v0 + acc·t stays positive. The effect therefore always ends on the target and never
        // moves backward.
        v0 = 1 - 0.5f * acc;
        // Places the effect on the same frame it is created; this first Update already adds one
        // frame's deltaTime.
        Update();
        return true;
    }

    public override void Update()
    {
        time += Time.deltaTime;
        // For a moving target, only the end point is refreshed, so the flight bends toward where
        // the target is now.
        if (!staticTarget && null != transTarget )
        {
            targetPos = transTarget.position;
        }
        
        float normalizedTime = Mathf.Clamp01(time / timeLen);
        // With acc 1 and v0 0.5, half the time gives 0.125 + 0.25 = 0.375 of the distance. With
        // acc 0, the factor equals the time and the motion is linear.
        float factor = 0.5f * acc * normalizedTime * normalizedTime + v0 * normalizedTime;
        Vector3 curPos = Vector3.Lerp(startPos, targetPos, factor);   //当前位置
        if (parabolaHeight>0)
        {
            // parabolaVar goes from -1 to 1, so the lift h·(1 − v²) is 0 at both ends and peaks at
            // parabolaHeight when factor is 0.5.
            float parabolaVar = Mathf.Lerp(-1, 1, factor);
            curPos.y += parabolaHeight * (1f - parabolaVar * parabolaVar);
        }
        if (keepLookForward)
        {
            effect.transform.LookAt(curPos);
        }
        
        effect.transform.position = curPos;
    }
};

/// <summary>
/// One point of a fly path: either a fixed position or an object whose position is re-read on each
/// GetPosition. It also holds the share of total flight progress covered by the section that starts
/// at this node.
/// </summary>
public class FlyPathNode
{
    private FlyPathNode()
    {
    }

    /// <summary>
    /// 以actor和可选的joint节点作为目标
    /// </summary>
    public static FlyPathNode CreateByActor(GameObject actor, string jointPointName)
    {
        // Returns null when there is no actor. If the joint is not found, the actor itself is the
        // target.
        if(null!=actor)
        {
            FlyPathNode node = new FlyPathNode();
            GameObject targetObject = actor;
            if (jointPointName.Length > 0)
            {
                GameObject jointPoint = GameObjectHelper.FindChildByName(actor, jointPointName);
                if (jointPoint != null)
                {
                    targetObject = jointPoint;
                }
            }
            node.targetObject = targetObject;
            node.targetPosition = targetObject.transform.position;
            return node;
        }
        return null;
    }
    public float SectionLength
    {
        get
        {
            return sectionLength;
        }
        set
        {
            sectionLength = value;
        }
    }
    /// <summary>
    /// 以一个定点为目标
    /// </summary>
    public static FlyPathNode CreateByPosition(Vector3 pos)
    {
        FlyPathNode node = new FlyPathNode();
        node.targetPosition = pos;
        return node;
    }

    public void SetTimeline(float _offset, float _duration)
    {
        offset = _offset;
        duration = _duration;
    }

    /// <summary>
    /// 获取此目标的位置
    /// </summary>
    public Vector3 GetPosition()
    {
        // Refreshes the cached position from the object, so actor nodes follow moving actors while
        // position nodes stay fixed.
        if (null != targetObject)
        {
            targetPosition = targetObject.transform.position;
        }
        return targetPosition;
    }


    /// <summary>
    /// 获取time处于
    /// </summary>
    /// <param name="step">到目前为止飞行过的整条路径百分比</param>
    public float GetFactor(float step)
    {
        // Converts overall path progress into progress within this node's section. It is 0 before
        // the section starts and exceeds 1 after it ends. For example, with offset 0.25 and
        // duration 0.5, a step of 0.5 gives 0.5.
        float passed = step - offset;
        if (passed <= 0)
        {
            return 0;
        }
        return passed / duration;
    }


    private GameObject targetObject;
    private Vector3 targetPosition;

    private float duration;
    private float offset;
    private float sectionLength;
};

/// <summary>
/// Flies an effect through a list of nodes. Each section's share of the flight is proportional to
/// its length measured at Init. Finish can switch the task to a straight glide onto the last node.
/// </summary>
public class EntityFlyPathEffectTask : EntityEffectTaskBase
{
    public EntityFlyPathEffectTask()
    {

    }
    public bool Init(GameObject caster, List<FlyPathNode> nodes, float _timeLen, float _parabolHeight, bool _keepLookForward, float _acc)
    {
        // At least one section is needed, so fewer than two nodes fail Init and the manager
        // destroys the effect.
        if (null == nodes || nodes.Count < 2)
        {
            return false;
        }
        pathNodes = nodes;
        // Source is null, so while the manager is shaded this task does not advance.
        base.Init(caster, null, null);
        timeLen = _timeLen;
        parabolaHeight = _parabolHeight;
        keepLookForward = _keepLookForward;
        acc = 2 * Mathf.Atan(_acc) * 2 / Mathf.PI;
        v0 = 1 - 0.5f * acc;

        // Section lengths use node positions at Init time. Later movement of actor nodes shifts
        // where the path goes but not the timing split.
        float totalLength = 0;
        for (int i = 0; i < nodes.Count - 1; i++)
        {
            FlyPathNode current = pathNodes[i];
            FlyPathNode next = pathNodes[i + 1];
            current.SectionLength = (next.GetPosition() - current.GetPosition()).magnitude;
            totalLength += current.SectionLength;
        }
        float sectionOffset = 0;
        // Each section's duration is its length over the total. For sections of length 3 and 1,
        // the first node gets offset 0 and duration 0.75, and the second gets offset 0.75 and
        // duration 0.25. The last node gets no timeline, because it is only a destination.
        for (int i = 0; i < nodes.Count - 1; i++)
        {
            FlyPathNode current = pathNodes[i];
            float sectionDuration = current.SectionLength / totalLength;
            current.SetTimeline(sectionOffset, sectionDuration);
            sectionOffset += sectionDuration;
        }
        currentPathNode = pathNodes[0];
        nextPathNode = pathNodes[1];
        nextPathNodeId = 1;
        finished = false;
        Update();
        return true;
    }
    /// <summary>
    /// Restarts the clock with the new duration and flies from the current position straight to the
    /// last node, replacing the remaining sections.
    /// </summary>
    public void Finish(float _timeLen)
    {
        finished = true;
        timeLen = _timeLen;
        time = 0;
        currentPathNode = FlyPathNode.CreateByPosition(currentPosition);
        nextPathNode = pathNodes[pathNodes.Count - 1];
        Update();
    }

    public override void Update()
    {
        // Skips the task until currentPathNode and nextPathNode have been assigned.
        if (null == currentPathNode && null == nextPathNode)
        {
            return;
        }
        time += Time.deltaTime;

        float factor;
        float normalizedTime = Mathf.Clamp01(time / timeLen);
        if (!finished)
        {
            factor = 0.5f * acc * normalizedTime * normalizedTime + v0 * normalizedTime;
            float progressNormalized = currentPathNode.GetFactor(factor);
            // Skips over every section already completed in this frame, so a large time step can
            // pass through several nodes. The loop stops at the last section.
            while (progressNormalized >= 1 && nextPathNodeId < pathNodes.Count - 1)
            {
                currentPathNode = nextPathNode;
                ++nextPathNodeId;
                nextPathNode = pathNodes[nextPathNodeId];
                progressNormalized = currentPathNode.GetFactor(factor);
            }
            // Once the final section is complete, the effect stays where it was last placed.
            if (progressNormalized >= 1)
            {
                return;         //到达终点后不更新位置
            }
            currentPosition = Vector3.Lerp(currentPathNode.GetPosition(), nextPathNode.GetPosition(), progressNormalized);//当前点已经推进到target的百分比
            if (parabolaHeight > 0)
            {
                // The arc uses overall progress, so a single hump spans the whole path rather than
                // each section.
                float parabolaVar = Mathf.Lerp(-1, 1, factor);
                currentPosition.y += parabolaHeight * (1f - parabolaVar * parabolaVar);
            }
        }
        else
        {
            // The finishing glide is linear in time, with no easing and no arc. Because
            // GetPosition is read each frame, it follows an actor-based last node.
            currentPosition = Vector3.Lerp(currentPathNode.GetPosition(), nextPathNode.GetPosition(), normalizedTime);//当前点已经推进到target的百分比
        }
        if (keepLookForward)
        {
            effect.transform.LookAt(currentPosition);
        }
        effect.transform.position = currentPosition;
    }

    private List<FlyPathNode> pathNodes;
    private FlyPathNode currentPathNode;
    private FlyPathNode nextPathNode;
    private int nextPathNodeId;

    private bool finished;
    private Vector3 currentPosition = Vector3.zero;

    private float timeLen;
    private float parabolaHeight;
    private bool keepLookForward;
    private float v0;
    private float acc;
};

/// <summary>
/// Stretches a LineRenderer between a source and a target, rewriting both ends every frame so the
/// line tracks moving objects.
/// </summary>
public class EntityLineEffectTask : EntityEffectTaskBase
{
	private LineRenderer line;
	private Transform transSource;
	private Transform transTarget;
	public EntityLineEffectTask()
	{

	}
	public override bool Init(GameObject caster, GameObject source, GameObject target)
	{
		base.Init(caster, source, target);
		line = effect.GetComponent<LineRenderer>();
        // LineRenderer is looked up on the effect, so effect must be set before Init is called.
        if(null == target || null == line)
		{
			return false;
		}
		transSource = source.transform;
		transTarget = target.transform;
		Update();
		return true;
	}
	public override void Update()
	{
        // Only points 0 and 1 are written.
        if (line != null && transSource != null && transTarget != null)
        {
            line.SetPosition(0, transSource.position);
            line.SetPosition(1, transTarget.position);
        }
	}
};

#endregion
