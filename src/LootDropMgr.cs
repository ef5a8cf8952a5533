/*
 * Spawns loot under this manager, picks a spread-out landing spot near the source, and computes
 * the launch velocity that LootObject.StartDrop then flies. A shaded flag sets the layer of both
 * new and existing loot. Leaving battle staggers departures from top to bottom, and BattleOver or
 * GameShutdown destroy all loot.
 */
using UnityEngine;
using System;

public class LootDropMgr : MonoBehaviourX
{
    /// <summary>
    /// Vertical acceleration in units per second squared, shared with LootObject.Update. The -50
    /// used in DropLoot is half of this value.
    /// </summary>
    public const float G = -100.0f;
    static LootDropMgr instance;

    LootDropMgr()
    {
        instance = this;
    }

    public static LootDropMgr Ins
    {
        get
        {
            return instance;
        }
    }

    public GameObject logicRoot;
    bool shaded = false;
    /// <summary>
    /// When shading, only loot still in flight moves to the Shade layer, and loot that has landed
    /// keeps its layer. Unshading moves every loot to Default.
    /// </summary>
    public void SetShaded(bool _shaded)
    {
        if (_shaded != shaded)
        {
            shaded = _shaded;
            LootObject[] lootObjs = GetComponentsInChildren<LootObject>();
            foreach (LootObject loot in lootObjs)
            {
                if (shaded)
                {
                    if (!loot.stabled)
                    {
                        GameObjectHelper.ChangeLayer(loot.gameObject, (int)LAYER_ID.Shade);
                    }
                }
                else
                {
                    GameObjectHelper.ChangeLayer(loot.gameObject, (int)LAYER_ID.Default);
                }
            }
        }
    }

    void OnBattleOver(object[] args)
    {
        GameObjectHelper.DestroyAllChildGameObject(this.gameObject);
        // Resetting the flag makes the next battle start unshaded, so its first SetShaded(true) is
        // not skipped as unchanged.
        shaded = false;
    }

    void Start()
    {
        scope.Listen("GameShutdown", OnBattleOver);
        scope.Listen("BattleOver", OnBattleOver);
        scope.Listen("LeaveBattleState", delegate(object[] args) {
            LootObject[] lootObjs = GetComponentsInChildren<LootObject>();
            // The comparison returns the screen-y difference, so loot higher on screen sorts
            // first. Gaps under one pixel truncate to 0 and count as equal.
            Array.Sort(lootObjs, delegate(LootObject x, LootObject y)
            {
                Vector3 xScreen = Camera.main.WorldToScreenPoint(x.transform.position);
                Vector3 yScreen = Camera.main.WorldToScreenPoint(y.transform.position);
                return (int)(yScreen.y - xScreen.y);
            });

            for(int i = 0; i < lootObjs.Length; ++i)
            {
                // Loot leaves from the top down at 0, 0.4 and 0.8 s and so on. Loot already due to
                // leave sooner keeps its earlier time.
                lootObjs[i].SetStayPending(0.4f * i);
            }
        });
    }


    public void DropLoot(string iconResource, Color qualityColor, float stayPending, 
                         GameObject killer, GameObject source, string sourcePoint, string resourceName, string fxName)
    {
        if(source == null || logicRoot == null)
        {
            Debug.LogWarning("DropLoot with null");
            return;
        }
        // 挂点设置
        GameObject srcRoot = source;
        // srcRoot stays the root so ActorControl is read from the actor, while src may be the
        // named child used as the spawn point.
        GameObject src = source;
        // A named attach point replaces the spawn position only if it is found; otherwise the root
        // is used and a warning is logged.
        if (sourcePoint.Length > 0)
        {
            GameObject child = GameObjectHelper.FindChildByName(source, sourcePoint, true);
            if (child != null)
            {
                src = child;
            }
            else
            {
                Debug.LogWarning("DropLoot src[" + sourcePoint + "]@" + source.name + " not existed! Use Root.");
            }
        }

        GameObject lootObj = GameObject.Instantiate(logicRoot) as GameObject;
        if(lootObj == null)
        {
            return;
        }
        LootObject loot = lootObj.GetComponent<LootObject>();

        GameObject objectNode = ResourceMgr.Load(resourceName) as GameObject;
        GameObject fxNode = ResourceMgr.Load(fxName) as GameObject;

        lootObj.name = iconResource;

        // Parenting now puts the new loot into the list that isTargetPositionTooClose scans, which
        // is why it passes itself to be skipped.
        lootObj.transform.parent = transform;

        Vector3 basepos = src.transform.position;
        lootObj.transform.position = basepos;

        ActorControl ac = srcRoot.GetComponent<ActorControl>();
        // Example: an actor with agentRadius 0.6 keeps a radius of 1, so the loot lands 2 to 3.5
        // units away before the angle jitter.
        float dropRadius = 1;
        if(null != ac)
        {
            dropRadius = Mathf.Max(ac.agentRadius, dropRadius);
        }

        Vector3 targetPos = basepos;
        // Up to six random spots are tried, pointing away from the killer or behind the source and
        // turned up to 60 degrees either way. If every spot is too close, the last one is kept.
        for(int i = 0; i <= 5; ++i)
        {
            Vector3 dir = killer != null ? basepos - killer.transform.position : -src.transform.forward;
            dir.y = 0;
            Vector3 offset = UnityEngine.Random.Range(dropRadius + 1, dropRadius + 2.5f) * dir.normalized;
            offset = Quaternion.Euler(0.0f, UnityEngine.Random.Range(-60.0f, 60.0f), 0.0f) * offset;
            targetPos = basepos + offset;
            if(!isTargetPositionTooClose(targetPos, loot))
            {
                break;
            }
        }
        NavMeshHit hit;
        // The spot is snapped to the nearest navmesh point within 5 units; if none is found, the
        // unsnapped spot is used.
        if(NavMesh.SamplePosition(targetPos, out hit, 5, NavMesh.AllAreas))
        {
            targetPos = hit.position;
        }

        lootObj.transform.LookAt(new Vector3(targetPos.x, basepos.y, targetPos.z));

        // timeJitter is a random time jitter of ±0.1 s. Its sign also picks whether the loot spins.
        float timeJitter = UnityEngine.Random.Range(-0.1f, 0.1f);
        float fixedTime = 0.45f + timeJitter;
        float baseSpeedY = 0;
        Vector3 totalOffset = targetPos - basepos;

        if (totalOffset.y < -50.0f)
        {
            // A far drop falls from rest. With G = -100, a drop of 200 takes sqrt(2*-200/-100) = 2
            // s.
            fixedTime = Mathf.Sqrt(2 * totalOffset.y / G);
        }
        else
        {
            // Solves dy = vy*t + (G/2)*t^2 for vy, so the arc reaches the target height at time t.
            // Example: dy = 0 and t = 0.45 give vy = 50*0.45 = 22.5.
            baseSpeedY = (totalOffset.y - (-50.0f * fixedTime * fixedTime)) / fixedTime;
        }
        Vector3 offsetSpeed = new Vector3(totalOffset.x / fixedTime, baseSpeedY, totalOffset.z / fixedTime);

        // The child count, which already includes this loot, becomes its sequence for UI depth
        // ordering.
        loot.StartDrop(iconResource, qualityColor, stayPending, targetPos, offsetSpeed, timeJitter > 0, objectNode, fxNode, transform.childCount);
        GameObjectHelper.ChangeLayer(lootObj, shaded ? (int)LAYER_ID.Shade : (int)LAYER_ID.Default);
        lootObj.SetActive(true);
    }

    bool isTargetPositionTooClose(Vector3 targetPos, LootObject selfObject)
    {
        Vector2 target2D = new Vector2(targetPos.x, targetPos.z);
        LootObject[] lootObjs = GetComponentsInChildren<LootObject>();
        for(int i = 0; i < lootObjs.Length; ++i)
        {
            if(lootObjs[i] != selfObject)
            {
                Vector3 otherPos = lootObjs[i].GetTargetPosition();
                Vector2 other2D = new Vector2(otherPos.x, otherPos.z);
                // A spot closer than 2 units on the ground plane to another loot's landing spot
                // counts as too close; heights are ignored.
                if ((other2D - target2D).sqrMagnitude < 2 * 2)
                    return true;
            }
        }
        return false;
    }
}
