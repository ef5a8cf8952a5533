/*
 * Runs short scripted movements for actors, each as a HitEffectTask that JumpMgr updates every
 * frame until its Update returns false. DieFadeoutTask raises a body linearly, JumpTask plays a
 * vertical arc, HitBackTask pushes an actor along the NavMesh with acceleration, and BlinkTask
 * dashes an actor up to a target. SceneManager sets JumpMgr's shaded flag, and while it is on,
 * jump, hit-back and blink tasks pause for actors frozen by show time. A task created while
 * shading was already on ignores that pause. Starting a hit-back or blink cancels any hit-back or
 * blink already moving the same actor.
 */
using System.Collections.Generic;
using UnityEngine;


public class JumpMgr : MonoBehaviourX
{
    private static JumpMgr instance = null;

    /// <summary>
    /// Set by SceneManager when freezing starts and ends, and handed to every task's Update; reset
    /// to false on "BattleOver" and "GameShutdown".
    /// </summary>
    private bool shaded = false;
    public static JumpMgr Ins
    {
        get
        {
            return instance;
        }
    }

    List<HitEffectTask> tasks = new List<HitEffectTask>();

    private JumpMgr()
    {
        instance = this;
    }

    void Start()
    {
        scope.Listen("BattleOver", (args) =>
        {
            tasks.Clear();
            shaded = false;
        }
        );

        scope.Listen("GameShutdown", (args) =>
        {
            tasks.Clear();
            shaded = false;
        }
        );
    }

    public void SetShaded(bool var)
    {
        shaded = var;
    }

    public bool IsShaded()
    {
        return shaded;
    }

    /// <summary>
    /// The fade-out task never calls Init and its Update ignores the shaded flag, so it keeps
    /// running during shading.
    /// </summary>
    public DieFadeoutTask PlayDieFadeout(GameObject target, float timeLen, float height)
    {
        DieFadeoutTask task = new DieFadeoutTask();
        task.Start(target, timeLen, height);
        tasks.Add(task);

        return task;
    }

    /// <summary>
    /// Height is floored at 0.01 here and again at 0.1 inside JumpTask. If an existing jump on the
    /// same target takes over through Continue, no task is added and null is returned, so callers
    /// must allow a null result.
    /// </summary>
    public JumpTask PlayJump(GameObject targetObj, float timeLen, float height)
    {
        if (height < 0.01f)
        {
            height = 0.01f;
        }

        for (int i = 0, cc = tasks.Count; i < cc; ++i)
        {
            var task = tasks[i];
            if (task is JumpTask)
            {
                JumpTask jTask = task as JumpTask;
                if (jTask.Continue(targetObj, timeLen, height))
                {
                    return null;
                };
            }
        }

        JumpTask jTask1 = new JumpTask();
        jTask1.Start(targetObj, timeLen, height);
        tasks.Add(jTask1);

        return jTask1;
    }

    /// <summary>
    /// Any hit-back or blink already moving the target is removed first, so such tasks started here
    /// never overlap on one actor.
    /// </summary>
    public HitBackTask PlayHitback(GameObject target, GameObject source, float dir, float timeLen, float initspeed, float accSpeed)
    {
        HitBackTask task = new HitBackTask();
        RemoveExistedTaskByActor(target);

        task.Start(target, source, dir, timeLen, initspeed, accSpeed);
        tasks.Add(task);

        return task;
    }

    public BlinkTask PlayBlink(GameObject source, GameObject target, float timeLen, bool reverse, int instanceId = 0)
    {
        BlinkTask task = new BlinkTask();
        RemoveExistedTaskByActor(source);

        task.Start(source, target, timeLen, reverse);
        tasks.Add(task);

        return task;
    }

    /// <summary>
    /// Only HitBackTask and BlinkTask entries are matched; jump and fade-out tasks on the same
    /// actor keep running. Returns true if at least one was removed.
    /// </summary>
    private bool RemoveExistedTaskByActor(GameObject objectToMove)
    {
        bool removed = false;

        for (int i = tasks.Count - 1; i >= 0; i--)
        {
            HitEffectTask task = tasks[i];
            if (task is HitBackTask || task is BlinkTask)
            {
                if (task.IsSameMoveActor(objectToMove))
                {
                    removed |= RemoveTask(task);
                }
            }
        }
        return removed;
    }

    /// <summary>
    /// Matches by reference and removes the first match found from the end; returns false for null
    /// or an unknown task.
    /// </summary>
    public bool RemoveTask(HitEffectTask task)
    {
        if (task == null)
        {
            return false;
        }

        for (int i = tasks.Count - 1; i >= 0; i--)
        {
            if (tasks[i] == task)
            {
                tasks.RemoveAt(i);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Iterates backwards so RemoveAt does not skip the entry after a finished task.
    /// </summary>
    public void Update()
    {
        float dt = Time.deltaTime;
        for (int i = tasks.Count - 1; i >= 0; --i)
        {
            HitEffectTask task = tasks[i];
            if (false == task.Update(dt, shaded))
            {
                tasks.RemoveAt(i);
            }
        }
    }
}

public class HitEffectTask
{
    /// <summary>
    /// Set by Init from the actor's ActorControl; stays null if Init failed, and then
    /// IsSameMoveActor always returns false.
    /// </summary>
    protected ActorControl moveActorCtrl;

    /// <summary>
    /// True when the task was created during shading; such tasks keep moving while the other tasks
    /// wait for frozen actors.
    /// </summary>
    protected bool ignoreShaded = false;
    // Use this for initialization
    public HitEffectTask()
    {

    }

    /// <summary>
    /// Returns false on a null object or a missing ActorControl; the Start methods here do not
    /// check the result. During shading the actor is also brought to the front through
    /// SceneManager, using its ActorAttr id.
    /// </summary>
    protected bool Init(GameObject actorObject)
    {
        if (null == actorObject)
        {
            return false;
        }

        moveActorCtrl = actorObject.GetComponent<ActorControl>();
        if (null == moveActorCtrl)
        {
            return false;
        }

        // JumpMgr is in shaded mode
        if (JumpMgr.Ins.IsShaded())
        {
            ignoreShaded = true;
            ActorAttr attr = actorObject.GetComponent<ActorAttr>();

            if (null != attr)
            {
                SceneManager.Ins.BringFrontActor(attr.actorId);
            }
        }

        return true;
    }

    public bool IsSameMoveActor(GameObject actorObj)
    {
        if (null == actorObj || null == moveActorCtrl)
            return false;
        return actorObj == moveActorCtrl.gameObject;
    }

    /// <summary>
    /// The base version returns false, so a plain HitEffectTask is dropped on its first update.
    /// </summary>
    public virtual bool Update(float dt, bool shaded)
    {
        return false;
    }
}


public class DieFadeoutTask : HitEffectTask
{
    GameObject body;
    GameObject ground;

    float timeLen = 0;
    float timeCounter = 0;
    float height = 0;

    public DieFadeoutTask()
    {
    }

    public void Start(GameObject go, float len, float h)
    {
        body = go.transform.Find("BODYROOT/BODY").gameObject;
        // GROUND is looked up among direct children only, while the body is found through the
        // fixed path BODYROOT/BODY.
        ground = GameObjectHelper.FindChildByName(go, "GROUND", false);
        timeLen = len;
        timeCounter = 0;
        height = h;
    }

    /// <summary>
    /// Height rises linearly with time: height 2 and length 1 give y = 0.5 at 0.25 seconds. A
    /// missing object is skipped.
    /// </summary>
    void SetPos(GameObject go)
    {
        if (go)
        {
            Vector3 pos = go.transform.localPosition;
            pos.y = height * timeCounter / timeLen;
            go.transform.localPosition = pos;
        }
    }

    /// <summary>
    /// The task ends once the counter reaches timeLen; the object keeps the last height set before
    /// that.
    /// </summary>
    public override bool Update(float dt, bool shaded)
    {
        timeCounter += dt;
        if (timeCounter >= timeLen)
        {
            return false;
        }
        SetPos(body);
        SetPos(ground);
        return true;
    }
}

public class JumpTask : HitEffectTask
{
    GameObject target;
    GameObject jumpObject;

    float timeCounter = 0;
    float timeLen = 1.0f;
    float height = 1.0f;

    public JumpTask()
    {

    }

    public override bool Update(float dt, bool shaded)
    {

        // While shaded, a task not created under shading waits without advancing time if its actor
        // is frozen or has no controller.
        if (shaded && !ignoreShaded)
        {
            if (null == moveActorCtrl || moveActorCtrl.IsFrozenByShowTime())
            {
                return true;
            }
        }
        timeCounter += dt;

        if (timeCounter >= timeLen)
        {
            End();
            return false;
        }

        if (jumpObject != null)
        {
            Vector3 localPos = jumpObject.transform.localPosition;
            // y = sin(pi * t / T)^(1/4) * height. With T 1 and height 2: t 0.5 gives 2, and t 0.1
            // gives sin 0.309, whose fourth root 0.745 gives y of about 1.49. The fourth root
            // keeps the body near the top for most of the jump.
            localPos.y = Mathf.Pow(Mathf.Sin(timeCounter / timeLen * Mathf.PI), 1.0f / 4) * height;
            jumpObject.transform.localPosition = localPos;
        }
        return true;
    }

    /// <summary>
    /// Clamps height to at least 0.1 and length to at least 0.001, so the arc formula never divides
    /// by zero.
    /// </summary>
    public void Start(GameObject targetObj, float len, float h)
    {
        target = targetObj;
        Init(targetObj);

        jumpObject = targetObj.transform.Find("BODYROOT/BODY").gameObject;
        timeLen = len;
        timeCounter = 0;
        height = h;

        if (height < 0.1f)
        {
            height = 0.1f;
        }

        if (timeLen < 0.001f)
        {
            timeLen = 0.001f;
        }
    }

    /// <summary>
    /// Returns false for a different target so PlayJump tries the next task. If the body is already
    /// at or above the requested height the current jump is kept and true is returned. Otherwise
    /// the arc is retargeted and the counter is set to the time at which the new arc has the
    /// current height.
    /// </summary>
    public bool Continue(GameObject targetObj, float len, float h)
    {
        if (target != targetObj)
        {
            return false;
        }

        float y = jumpObject.transform.localPosition.y;

        if (y >= h)
        {
            return true;
        }
        height = h;
        if (height < 0.1f)
        {
            height = 0.1f;
        }
        timeLen = len;
        if (timeLen < 0.001f)
        {
            timeLen = 0.001f;
        }
        // This inverts the arc formula: sin(pi t / T) = (y / height)^4, so t = asin(k) / pi * T.
        // Example: y 1, height 2, T 1 gives k 0.0625 and t of about 0.02, which lands on the
        // rising half. The clamp keeps Asin within its domain.
        float k = Mathf.Pow(y / height, 4);
        if (k > 1)
        {
            k = 1;
        }
        else if (k < -1)
        {
            k = -1;
        }
        timeCounter = Mathf.Asin(k) / Mathf.PI * timeLen;
        return true;
    }

    /// <summary>
    /// Puts the body back on the ground (local y 0) when the jump finishes.
    /// </summary>
    public void End()
    {
        if (jumpObject != null)
        {
            Vector3 localPos = jumpObject.transform.localPosition;
            localPos.y = 0;
            jumpObject.transform.localPosition = localPos;
        }
    }
}

public class HitBackTask : HitEffectTask
{
    GameObject source;
    GameObject target;
    private float timeLen;
    private float initSpeed;
    private float accelarateSpeed;
    private float timeCounter;
    private Vector3 startPosition;
    private Vector3 direction;

    // Use this for initialization
    public HitBackTask()
    {

    }

    /// <summary>
    /// The push direction is the unit vector from source to target, scaled by dir; a negative dir
    /// pulls toward the source. If the two are at the same spot, Normalize gives a zero vector and
    /// the target does not move.
    /// </summary>
    public void Start(GameObject _target, GameObject _source, float dir, float _timeLen, float _initspeed, float _accSpeed)
    {
        Init(_target);
        source = _source;
        target = _target;
        timeLen = _timeLen;
        initSpeed = _initspeed;
        accelarateSpeed = _accSpeed;
        startPosition = target.transform.position;
        direction = target.transform.position - source.transform.position;
        direction.Normalize();
        direction *= dir;
        timeCounter = 0;
    }

    public override bool Update(float dt, bool shaded)
    {
        if (shaded && !ignoreShaded)
        {
            if (null == moveActorCtrl || moveActorCtrl.IsFrozenByShowTime())
            {
                return true;
            }
        }

        timeCounter += dt;
        if (timeCounter >= timeLen || target == null)
        {
            return false;
        }
        // Distance from the start point is v0 * t + a * t² / 2: initSpeed 4, accSpeed -4 and t 0.5
        // give 2 - 0.5 = 1.5.
        float distance = initSpeed * timeCounter + accelarateSpeed * timeCounter * timeCounter / 2;
        Vector3 newPos = startPosition + direction * distance;
        NavMeshHit hit;
        // The position is snapped to the NavMesh within 5 units; if no point is found, the target
        // stays where it is this frame.
        if (NavMesh.SamplePosition(newPos, out hit, 5.0f, NavMesh.AllAreas))
        {
            target.transform.position = hit.position;
        }
        return true;
    }
}

public class BlinkTask : HitEffectTask
{
    GameObject source;
    GameObject target;
    private float timeLen;
    private float timeCount;
    private float radius;
    private bool flag;
    private Vector3 forward;
    private Vector3 position;


    // Use this for initialization
    public BlinkTask()
    {

    }

    /// <summary>
    /// A missing source or target clears flag, so the task is dropped on its first update. The
    /// radius is the sum of both agents' radii, so the source stops at the target's edge; reverse
    /// negates it so the stop point is past the target. The target's position and the approach
    /// direction are recorded at start, the position as a fallback if the target is destroyed.
    /// </summary>
    public void Start(GameObject _source, GameObject _target, float _timeLen, bool reverse)
    {
        Init(_source);

        source = _source;
        target = _target;
        timeLen = _timeLen;
        timeCount = 0;
        flag = true;
        if (source == null || target == null)
        {
            flag = false;
            return;
        }

        radius = 0;
        if (moveActorCtrl != null)
        {
            radius += moveActorCtrl.agentRadius;
        }
        var ac = target.GetComponent<ActorControl>();
        if (ac != null)
        {
            radius += ac.agentRadius;
        }

        position = target.transform.position;
        forward = (target.transform.position - source.transform.position).normalized;
        if (reverse)
        {
            radius = -radius;
        }
    }

    protected Vector3 GetTargetPosition()
    {
        if (target == null)
        {
            return position;
        }
        return target.transform.position;
    }

    public override bool Update(float dt, bool shaded)
    {
        if (!flag)
        {
            return false;
        }
        if (source == null)
        {
            return false;
        }

        if (shaded && !ignoreShaded)
        {
            if (null == moveActorCtrl || moveActorCtrl.IsFrozenByShowTime())
            {
                return true;
            }
        }

        timeCount += dt;

        if (timeCount >= timeLen)
        {
            // When time runs out, the source is snapped to the stop point directly, without
            // NavMesh sampling.
            source.transform.position = GetTargetPosition() - forward * radius;
            return false;
        }
        Vector3 dirToTarget = (GetTargetPosition() - source.transform.position).normalized;
        // What is left to cover is the distance to the target minus the stop radius.
        float distance = Vector3.Distance(GetTargetPosition(), source.transform.position) - radius;

        float remainTime = timeLen - timeCount;
        // On the final step the source is placed at the stop point, through the NavMesh when a
        // point is found.
        if (remainTime <= dt)
        {
            Vector3 pos = GetTargetPosition() - forward * radius;
            NavMeshHit hit;
            if (NavMesh.SamplePosition(pos, out hit, 5.0f, NavMesh.AllAreas))
            {
                source.transform.position = hit.position;
            }
            return true;
        }
        // Each frame covers the fraction dt / remainTime of what is left, so arrival matches
        // timeLen: distance 6, dt 0.1 and remain 0.3 give a 2-unit step.
        Vector3 offset = dirToTarget * distance * dt / remainTime;
        Vector3 newPos = source.transform.position + offset;
        NavMeshHit hit2;
        if (NavMesh.SamplePosition(newPos, out hit2, 5.0f, NavMesh.AllAreas))
        {
            source.transform.position = hit2.position;
        }

        return true;
    }
}
