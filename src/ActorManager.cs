/*
 * Keeps a registry of battle actors, built from a logic-root template plus a loaded body prefab,
 * and of lightweight dummy markers, and answers queries about them by id, camp and position. Actor
 * ids count up from 1 and dummy ids count down from -10001, so one lookup can search both
 * dictionaries without clashes. Events subscribed in Start drive a battle state in which BS_OVER
 * is terminal until EnterBattle, LeaveBattle or ClearAll resets it. While sync is enabled, every
 * fourth call to SyncActorPosition samples actor positions and pushes them to Lua, and when debug
 * recording is on it keeps them per sync frame for the battle log. Each Update turns a
 * single-finger touch into one "TouchMonster" event listing up to five touched actor ids.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActorManager : MonoBehaviourX
{
    /// <summary>
    /// SyncActorPosition records only once per this many calls: with 4, the 4th, 8th and 12th calls
    /// each run RecordBattle.
    /// </summary>
    public const int POSITION_SYNC_FRAMES = 4;

    public const int BS_NONE = 0;
    public const int BS_BATTLE = 1;
    public const int BS_IDLE = 2;
    public const int BS_OVER = 3;

    private const string BODY_COL_NAME = "p_body_col";
    private const string GROUND_NAME = "p_ground";
    private const string HEART_POINT_NAME = "p_heart_point";

    /// <summary>
    /// Assigning the static field here makes Ins return whichever instance was constructed last; it
    /// stays null until one is.
    /// </summary>
    private ActorManager()
    {
        ActorManager.instance = this;
    }

    private static ActorManager instance = null;
    private bool syncEnable;
    public int syncFrame;
    public int syncCount;
    public int gameFrame;
    private int battleState;
    /// <summary>
    /// AddActor pre-increments this, so the first actor gets id 1 and 0 stays free to mean "no
    /// actor" in AddActor, GetActorTypeId and GetActorIdByChild.
    /// </summary>
    private static int ACTORID = 0;

    public GameObject logicRoot;

    public static bool DEBUG_WRITE_BATTLE_RECORD = true;
    public static bool DEBUG_SHOW_VISUAL_COLLIDER = false;

    private static int DUMMY_ID_MAX = -10000;
    /// <summary>
    /// AddDummy decrements before use, so ids run -10001, -10002 and so on; ActorDie treats any id
    /// at or below DUMMY_ID_MAX as a dummy.
    /// </summary>
    private static int DUMMYID = DUMMY_ID_MAX;

    public static ActorManager Ins
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Actors are checked first, then dummies; the id ranges are disjoint, so at most one
    /// dictionary can match.
    /// </summary>
    public GameObject GetActor(int actorId)
    {
        GameObject obj;
        if (actors.TryGetValue(actorId, out obj))
        {
            return obj;
        }
        if(dummies.TryGetValue(actorId, out obj))
        {
            return obj;
        }
        return null;
    }

    private Dictionary<int, GameObject> actors = new Dictionary<int, GameObject>();
    private Dictionary<int, GameObject> dummies = new Dictionary<int, GameObject>();
    /// <summary>
    /// Dummy roots released by DestroyActor wait here inactive and without children until AddDummy
    /// reuses them.
    /// </summary>
    private List<GameObject> dummiesRecycleList = new List<GameObject>();
    /// <summary>
    /// Maps a sync frame number to the positions recorded at that frame; entries are added only
    /// while DEBUG_WRITE_BATTLE_RECORD is on.
    /// </summary>
    private Dictionary<int, List<SyncActPos>> syncs = new Dictionary<int, List<SyncActPos>>();

    void Start()
    {
        // Mission complete, mission failed and time-out all move the state to BS_OVER; only
        // complete and failed also write the battle log.
        scope.Listen("EnterBattleState", new CALLBACK(OnEnterBattleState));
        scope.Listen("LeaveBattleState", new CALLBACK(OnLeaveBattleState));
        scope.Listen("GamePlayMissionComplete", new CALLBACK(OnVictory));
        scope.Listen("GamePlayMissionFailed", new CALLBACK(OnStageMissionFailed));
        scope.Listen("GamePlayTimeOut", new CALLBACK(OnStageMissionFailed));
        scope.Listen("BattlePrepare", new CALLBACK(OnBattlePrepare));
        scope.Listen("HerosPrepareBattle", new CALLBACK(OnHerosGotoBattle));
        scope.Listen("PrepareVictory", new CALLBACK(OnPrepareVictory));
        scope.Listen("GameShutdown", (args) =>
        {
            ClearAll();
        });
    }

    void OnBattlePrepare(object[] args)
    {
        // Drops the previous battle's recorded positions and check frames, so both logs cover only
        // the battle being prepared.
        syncs.Clear();
        checkFrames.Clear();
    }

    void OnStageMissionFailed(object[] args)
    {
        battleState = BS_OVER;
        WriteBattleLog();
    }

    void OnPrepareVictory(object[] args)
    {
        battleState = BS_OVER;
    }

    void OnVictory(object[] args)
    {
        battleState = BS_OVER;
        WriteBattleLog();
    }

    void OnEnterBattleState(object[] args)
    {
        if (battleState == BS_OVER)
        {//结束状态不能退出
            return;
        }
        battleState = BS_BATTLE;
    }

    void OnHerosGotoBattle(object[] args)
    {
        if (battleState == BS_OVER)
        {//结束状态不能退出
            return;
        }
        battleState = BS_IDLE;
    }

    void OnLeaveBattleState(object[] args)
    {
        if (battleState == BS_OVER)
        {//结束状态不能退出
            return;
        }
        battleState = BS_IDLE;
        // Only player-camp actors are told to leave battle; every root is assumed to carry
        // ActorAttr and ActorControl, as AddActor's template supplies them.
        foreach (KeyValuePair<int, GameObject> item in actors)
        {
            ActorAttr attr = item.Value.GetComponent<ActorAttr>();
            if (attr.camp == CampType.CT_PLAYER)
            {
                ActorControl actorCtrl = item.Value.GetComponent<ActorControl>();
                actorCtrl.LeaveBattleState();
            }
        }
    }

    /// <summary>
    /// Makes each box and sphere collider under the p_body_col child visible by adding a mesh and
    /// material copied from a temporary primitive. The primitive is created only once a collider of
    /// that kind is found and is destroyed after the loop.
    /// </summary>
    void AddVisualMeshCollider(GameObject body)
    {
        GameObject goParent = GameObjectHelper.FindChildByName(body, BODY_COL_NAME, true);
        if (goParent == null)
        {
            return;
        }
        GameObject goBox = null;
        BoxCollider[] boxColliders = goParent.GetComponentsInChildren<BoxCollider>();
        for (int i = 0; i < boxColliders.Length; i++)
        {
            if (goBox == null)
            {
                goBox = GameObject.CreatePrimitive(PrimitiveType.Cube);
            }
            MeshFilter mFilter = boxColliders[i].gameObject.AddComponent<MeshFilter>();
            mFilter.mesh = goBox.GetComponent<MeshFilter>().mesh;
            MeshRenderer mRender = boxColliders[i].gameObject.AddComponent<MeshRenderer>();
            mRender.material = goBox.GetComponent<MeshRenderer>().material;
        }
        if (goBox != null)
        {
            GameObject.Destroy(goBox);
        }
        GameObject goSphere = null;
        SphereCollider[] sphereColliders = goParent.GetComponentsInChildren<SphereCollider>();
        for (int i = 0; i < sphereColliders.Length; i++)
        {
            if (goSphere == null)
            {
                goSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            }
            MeshFilter mFilter = sphereColliders[i].gameObject.AddComponent<MeshFilter>();
            mFilter.mesh = goSphere.GetComponent<MeshFilter>().mesh;
            MeshRenderer mRender = sphereColliders[i].gameObject.AddComponent<MeshRenderer>();
            mRender.material = goSphere.GetComponent<MeshRenderer>().material;
        }
        if (goSphere != null)
        {
            GameObject.Destroy(goSphere);
        }
    }

    /// <summary>
    /// Returns 0 when the prefab fails to load; otherwise returns the new actor id. The scale
    /// argument sizes the root, and the body sits at local scale one beneath it.
    /// </summary>
    public int AddActor(string prefab
        , int actorTypeId, float x, float y, float z, int camp, float scale, float radius, float acclerateSpd, float augularSpd, float shadowWidth, float shadowHeight
        , bool buildCollider, bool leanBodyByTerrain, int sequence, float heartHeight, float rotationX, float rotationY, float rotationZ, int avoidPrio, float hpBarHeight)
    {
        GameObject goPrefab = ResourceMgr.Load(prefab) as GameObject;
        if (null == goPrefab)
        {
            return 0;
        }

        // The template must contain BODYROOT and GROUND/ShadowPlane children and the ActorAttr,
        // NavMeshAgent and ActorControl components; if a child is missing, FindChild returns null
        // and the .gameObject access throws.
        GameObject goRoot = GameObject.Instantiate(logicRoot) as GameObject;
        goRoot.transform.parent = gameObject.transform;

        GameObject goBodyRoot = goRoot.transform.FindChild("BODYROOT").gameObject;
        GameObject goBody = GameObject.Instantiate(goPrefab) as GameObject;
        goBody.name = "BODY";
        goBody.tag = "ActorBody";
        goBody.transform.parent = goBodyRoot.transform;
        goBody.transform.localScale = Vector3.one;
        goBody.transform.localPosition = Vector3.zero;
        GameObjectHelper.SetParticleScale(goBody, scale);

        GameObject goShadowPlane = goRoot.transform.FindChild("GROUND/ShadowPlane").gameObject;
        goShadowPlane.transform.localScale = new Vector3(shadowWidth, shadowHeight, 1);


        Vector3 posModify = new Vector3(x, y, z);
        NavMeshHit navHit;
        // Snaps to the nearest navmesh point within 5 units; with no hit, the requested position
        // is used unchanged.
        if (NavMesh.SamplePosition(posModify, out navHit, 5, NavMesh.AllAreas))
        {
            posModify = navHit.position;
        }

        goRoot.transform.localScale = new Vector3(scale, scale, scale);
        goRoot.transform.rotation = Quaternion.Euler(new Vector3(rotationX, rotationY, rotationZ));
        goRoot.transform.position = posModify;

        ActorAttr attr = goRoot.GetComponent<ActorAttr>();
        attr.camp = camp;
        attr.actorTypeId = actorTypeId;
        // ACTORID is incremented once here, and ctrl.Init, actors.Add and the return value all
        // read that same value afterwards.
        attr.actorId = ++ACTORID;
        attr.sequence = sequence;
        attr.hpBarHeight = hpBarHeight;

        NavMeshAgent agent = goRoot.GetComponent<NavMeshAgent>();
        // The agent is configured while disabled, with zero stopping distance so it moves all the
        // way onto its destination.
        agent.enabled = false;
        agent.radius = radius;
        agent.acceleration = acclerateSpd;
        agent.angularSpeed = augularSpd;
        agent.stoppingDistance = 0;
        agent.avoidancePriority = avoidPrio;

        ActorControl ctrl = goRoot.GetComponent<ActorControl>();
        ctrl.Init(ACTORID, agent, goBody.GetComponent<Animator>(), goBodyRoot.GetComponent<Animation>(), leanBodyByTerrain);

        GameObject goBodyCol = GameObjectHelper.FindChildByName(goBody, BODY_COL_NAME, true);
        // The body's collider child is removed unless buildCollider is set.
        if (goBodyCol && !buildCollider)
        {
            GameObject.Destroy(goBodyCol);
        }

        GameObject goGround = GameObjectHelper.FindChildByName(goBody, GROUND_NAME, true);
        if (goGround)
        {
            GameObject goHeartPoint = new GameObject(HEART_POINT_NAME);
            goHeartPoint.transform.localScale = Vector3.one;
            goHeartPoint.transform.parent = goGround.transform;
            // The offset is added in world space after parenting, so the heart point sits
            // heartHeight world units above the ground point whatever the root scale.
            goHeartPoint.transform.position = goGround.transform.position + new Vector3(0, heartHeight, 0);
        }
        actors.Add(ACTORID, goRoot);
        return ACTORID;
    }

    /// <summary>
    /// Reuses the oldest pooled root or creates one under this transform rotated 90 degrees about
    /// x. Only y follows the navmesh, while x and z keep the input: (3,10,4) with offsetY 1 and a
    /// hit at y=2 gives (3,3,4); with no hit it gives (3,11,4).
    /// </summary>
    public int AddDummy(float x, float y, float z, float offsetY)
    {
        GameObject goRoot;
        if (dummiesRecycleList.Count > 0)
        {
            goRoot = dummiesRecycleList[0];
            goRoot.SetActive(true);
            dummiesRecycleList.RemoveAt(0);
        }
        else
        {
            goRoot = new GameObject("dummy");
            goRoot.transform.parent = transform;
            goRoot.transform.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));
        }
        Vector3 posModify = new Vector3(x, y, z);
        NavMeshHit navHit;
        if (NavMesh.SamplePosition(posModify, out navHit, 5, NavMesh.AllAreas))
        {
            posModify.y = navHit.position.y + offsetY;
        }
        else
        {
            posModify.y += offsetY;
        }
        goRoot.transform.position = posModify;
        DUMMYID--;
        dummies.Add(DUMMYID, goRoot);
        return DUMMYID;
    }

    /// <summary>
    /// Returns ids in dictionary enumeration order; dummies are never included.
    /// </summary>
    public List<int> GetActorsByCamp(int camp)
    {
        List<int> retList = new List<int>();
        foreach (KeyValuePair<int, GameObject> item in actors)
        {
            ActorAttr attr = item.Value.gameObject.GetComponent<ActorAttr>();
            if (attr.camp == camp)
            {
                retList.Add(item.Key);
            }
        }
        return retList;
    }

    /// <summary>
    /// Yields 0 for dummy ids and for unknown ids.
    /// </summary>
    public int GetActorTypeId(int actorId)
    {
        GameObject go;
        if (actors.TryGetValue(actorId, out go))
        {
            ActorAttr attr = go.GetComponent<ActorAttr>();
            return attr.actorTypeId;
        }

        return 0;
    }

    /// <summary>
    /// Leaves the id counters alone, so ids keep growing across calls; only ClearAll restarts them.
    /// </summary>
    public void Clear()
    {
        foreach (KeyValuePair<int, GameObject> kvp in actors)
        {
            GameObject.Destroy(kvp.Value);
        }
        actors.Clear();

        foreach (KeyValuePair<int, GameObject> kvp in dummies)
        {
            GameObject.Destroy(kvp.Value);
        }
        dummies.Clear();
        for(int i = 0; i < dummiesRecycleList.Count; i++)
        {
            GameObject.Destroy(dummiesRecycleList[i]);
        }
        dummiesRecycleList.Clear();
    }

    /// <summary>
    /// Real actors are destroyed outright. A dummy is deactivated, stripped of its children and
    /// pooled for AddDummy. Unknown ids are ignored.
    /// </summary>
    public void DestroyActor(int actorId)
    {
        GameObject go = GetActor(actorId);
        if (go != null)
        {
            if (actors.Remove(actorId))
            {
                GameObject.Destroy(go);
            }
            else
            {
                dummies.Remove(actorId);
                go.SetActive(false);
                GameObjectHelper.DestroyAllChildGameObject(go);
                dummiesRecycleList.Add(go);
            }
        }
    }

    /// <summary>
    /// The object stays registered. Setting alive to false keeps it out of GetFollowActor,
    /// GetFriendActorCenter and GetFollowPoint, and hiding the direct GROUND child takes its shadow
    /// plane with it.
    /// </summary>
    public void ActorDie(int actorId)
    {
        GameObject go = GetActor(actorId);
        if (actorId <= DUMMY_ID_MAX)
        {
            Debug.LogWarning("Why Dummy Die? of " + actorId);
            return;
        }

        if (go != null)
        {
            ActorAttr attr = go.GetComponent<ActorAttr>();
            if (attr)
            {
                attr.alive = false;
            }

            ActorControl ctrl = go.GetComponent<ActorControl>();
            if (ctrl)
            {
                ctrl.SetWalkEnable(false);
            }
            GameObject goGround = GameObjectHelper.FindChildByName(go, "GROUND", false);
            if (goGround)
            {
                goGround.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Picks the living player with the lowest sequence; because the test is strict, a tie goes to
    /// the actor enumerated first. Returns null when none is alive, and sequences of 1000000 or
    /// more are never chosen.
    /// </summary>
    public GameObject GetFollowActor()
    {
        int minSeq = 1000000;
        GameObject goFollow = null;
        foreach (KeyValuePair<int, GameObject> item in actors)
        {
            ActorAttr attr = item.Value.GetComponent<ActorAttr>();
            if (attr.camp != CampType.CT_PLAYER)
            {
                continue;
            }
            if (!attr.alive)
            {
                continue;
            }
            if (attr.sequence < minSeq)
            {
                minSeq = attr.sequence;
                goFollow = item.Value;
            }
        }

        return goFollow;
    }

    /// <summary>
    /// Averages the positions of living players: (0,0,0) and (4,0,2) give (2,0,1). With none alive
    /// it returns the zero vector.
    /// </summary>
    public Vector3 GetFriendActorCenter()
    {
        Vector3 centerPos = Vector3.zero;
        int count = 0;
        foreach (KeyValuePair<int, GameObject> item in actors)
        {
            ActorAttr attr = item.Value.GetComponent<ActorAttr>();
            if (attr.camp != CampType.CT_PLAYER)
            {
                continue;
            }
            if (!attr.alive)
            {
                continue;
            }
            centerPos += attr.transform.position;
            count++;
        }
        if (count > 0)
        {
            return centerPos / count;
        }

        return centerPos;
    }

    public int GetBattleState()
    {
        return battleState;
    }

    /// <summary>
    /// Returns zero when the battle is over or no follower exists, and the follower's position when
    /// idle. Otherwise, including BS_NONE, it returns the centre of the axis-aligned box around
    /// living actors of any camp within the radius of the follower.
    /// </summary>
    public Vector3 GetFollowPoint(float raidus)
    {
        GameObject goFollow = GetFollowActor();
        if (battleState == BS_OVER || goFollow == null)
        {
            return Vector3.zero;
        }
        Vector3 centerPos = goFollow.transform.position;
        if (battleState == BS_IDLE)
        {
            return centerPos;
        }

        // The follower lies at distance 0 from itself, so it always qualifies and replaces both
        // start values. With the follower at (0,0,0) and an enemy at (6,0,2) inside the radius,
        // the result is (3,0,1).
        Vector3 minPos = new Vector3(100000, 100000, 100000);
        Vector3 maxPos = new Vector3(-100000, -100000, -100000);

        foreach (KeyValuePair<int, GameObject> item in actors)
        {
            Vector3 checkPos = item.Value.transform.position;
            float d = Vector3.Distance(checkPos, centerPos);
            if (d > raidus)
            {
                continue;
            }
            ActorAttr attr = item.Value.GetComponent<ActorAttr>();
            if (!attr.alive)
            {
                continue;
            }
            if (checkPos.x < minPos.x)
            { minPos.x = checkPos.x; }
            if (checkPos.x > maxPos.x)
            { maxPos.x = checkPos.x; }
            if (checkPos.y < minPos.y)
            { minPos.y = checkPos.y; }
            if (checkPos.y > maxPos.y)
            { maxPos.y = checkPos.y; }
            if (checkPos.z < minPos.z)
            { minPos.z = checkPos.z; }
            if (checkPos.z > maxPos.z)
            { maxPos.z = checkPos.z; }
        }

        Vector3 vRet = (minPos + maxPos) * 0.5f;
        return vRet;
    }

    /// <summary>
    /// Differs from LeaveBattle only in enabling sync; neither resets syncCount or the id counters.
    /// </summary>
    public void EnterBattle()
    {
        Clear();
        syncEnable = true;
        syncs.Clear();
        gameFrame = 0;
        syncFrame = 0;
        battleState = BS_NONE;
    }

    public void LeaveBattle()
    {
        Clear();
        syncEnable = false;
        syncs.Clear();
        gameFrame = 0;
        syncFrame = 0;
        battleState = BS_NONE;
    }

    /// <summary>
    /// Only actors whose SyncPosition returns true are sampled. Frames with no samples are neither
    /// stored nor sent, so keys in syncs can have gaps.
    /// </summary>
    void RecordBattle()
    {
        List<SyncActPos> rec = new List<SyncActPos>();
        foreach(KeyValuePair<int, GameObject> item in actors)
        {
            ActorControl ctrl = item.Value.GetComponent<ActorControl>();
            SyncActPos pos = new SyncActPos();
            if (ctrl.SyncPosition(out pos.id, out pos.pos))
            {
                rec.Add(pos);
            }
        }

        if (rec.Count > 0)
        {
            if (DEBUG_WRITE_BATTLE_RECORD)
            {
                syncs[syncFrame] = rec;
            }
            LuaFunSet.SetActorsPosition(rec);
        }
    }

    public void SyncActorPosition()
    {
        if (!syncEnable)
        {
            return;
        }
        // Sync frames advance only on recording calls: after 8 calls, syncFrame has risen by 2.
        syncCount++;
        if (syncCount < POSITION_SYNC_FRAMES)
        {
            return;
        }
        syncCount = 0;
        RecordBattle();
        syncFrame ++;
    }

    /// <summary>
    /// Ignores every parameter and only writes the battle log.
    /// </summary>
    public void SaveGameReport(int sceneId, int heroId1, int heroId2, int heroId3, int heroId4, int heroId5)
    {
        WriteBattleLog();
    }

    /// <summary>
    /// Walks up parents until a transform carries ActorAttr, which resolves a hit on a body
    /// collider to its actor root; returns 0 when none is found.
    /// </summary>
    int GetActorIdByChild(Transform t)
    {
        while (t != null)
        {
            ActorAttr attr = t.GetComponent<ActorAttr>();
            if (attr != null)
            {
                return attr.actorId;
            }
            t = t.transform.parent;
        }
        return 0;
    }

    /// <summary>
    /// Acts only on exactly one touch. pressFireFocus makes the event fire once per press and
    /// clears when the touch ends, the touch count changes or the UI camera catches the point.
    /// </summary>
    private void UpdateFireFocus()
    {
        bool onDown = false;
        Vector3 pos = Vector3.zero;
        if (Input.touchCount == 1)
        {
            onDown = true;
            pos = Input.GetTouch(0).position;
        }
        if (!onDown || Camera.main == null)
        {
            pressFireFocus = false;
            return;
        }
        if (UICamera.Raycast(pos))
        {
            pressFireFocus = false;
            return;
        }
        if (pressFireFocus)
        {
            return;
        }
        Ray ray = Camera.main.ScreenPointToRay(pos);
        var hitList = Physics.RaycastAll(ray);
        // Holds up to five distinct actor ids in the order RaycastAll returns them, which is not
        // sorted by distance. Unused slots stay 0, and the event still fires when nothing was hit.
        int[] arr = new int[5];
        int len = 0;
        foreach (RaycastHit hit in hitList)
        {
            if (hit.collider == null)
            {
                continue;
            }
            if (hit.collider.gameObject == null)
            {
                continue;
            }
            int id = GetActorIdByChild(hit.collider.gameObject.transform);
            if (id == 0)
            {
                continue;
            }
            bool isExist = false;
            for (int i = 0; i < len; i++)
            {
                if (arr[i] == id)
                {
                    isExist = true;
                    break;
                }
            }
            if (isExist)
            {
                continue;
            }
            arr[len] = id;
            len++;
            if (len >= arr.Length)
            {
                break;
            }
        }

        object[] args = new object[] { arr[0], arr[1], arr[2], arr[3], arr[4] };
        pressFireFocus = true;
        LuaFunSet.FireEvent("TouchMonster", args);
    }

    private bool pressFireFocus = false;

    public void Update()
    {
        UpdateFireFocus();
    }

    // The positions recorded at each sync frame, one line an actor: frame, id, position.
    public void WriteBattleLog()
    {
        if (!DEBUG_WRITE_BATTLE_RECORD)
        {
            return;
        }
        // Frames are written in ascending order, and the entries within each frame in their
        // recorded order.
        List<int> frames = new List<int>(syncs.Keys);
        frames.Sort();
        DbgLogFile.Open("BattleLog.txt");
        foreach (int frame in frames)
        {
            foreach (SyncActPos pos in syncs[frame])
            {
                DbgLogFile.Append(string.Format("{0} {1} {2}\n", frame, pos.id, pos.pos));
            }
        }
        DbgLogFile.Flush();
        DbgLogFile.Close();
    }

    /// <summary>
    /// Emptied by OnBattlePrepare and filled by SyncCheckFrame only while debug recording is on.
    /// </summary>
    public List<SyncCheckerFrame> checkFrames = new List<SyncCheckerFrame>();
    public void SyncCheckFrame(string info, int frameId, int subFrameId)
    {
        if (!DEBUG_WRITE_BATTLE_RECORD)
        {
            return;
        }
        SyncCheckerFrame frame = new SyncCheckerFrame();
        frame.frameId = frameId;
        frame.subFrameId = subFrameId;
        frame.info = info;
        checkFrames.Add(frame);
    }

    // The check frames in the order they came, one line each: frame.subFrame info.
    public void WriteCheckLog()
    {
        if (!DEBUG_WRITE_BATTLE_RECORD)
        {
            return;
        }
        DbgLogFile.Open("CheckLog.txt");
        foreach (SyncCheckerFrame frame in checkFrames)
        {
            DbgLogFile.Append(string.Format("{0}.{1} {2}\n", frame.frameId, frame.subFrameId, frame.info));
        }
        DbgLogFile.Flush();
        DbgLogFile.Close();
    }

    /// <summary>
    /// Unlike Clear, this also restarts the id counters, so the next ids are again 1 and -10001,
    /// and it resets syncCount too.
    /// </summary>
    public void ClearAll()
    {
        Clear();
        ACTORID = 0;
        DUMMY_ID_MAX = -10000;
        DUMMYID = DUMMY_ID_MAX;
        syncEnable = false;
        syncFrame = 0;
        syncCount = 0;
        battleState = BS_NONE;
    }

    public void SetActorPosInReplayMode(int actorId, double x, double y, double z)
    {
        // Only real actors are moved, and dummy ids are ignored; the double coordinates are
        // narrowed to float.
        if (actors.ContainsKey(actorId))
        {
            GameObject go = actors[actorId];
            go.transform.position = new Vector3((float)x, (float)y, (float)z);
        }
    }

    // A battle record kept in the debug log folder, read back by ReadProto (null when missing).
    public void WriteProto(string filename, byte[] buffer)
    {
        BaseHelper.MakDirValid(DirDefine.DBGLOG_DIR);
        System.IO.File.WriteAllBytes(System.IO.Path.Combine(DirDefine.DBGLOG_DIR, filename), buffer);
    }

    public byte[] ReadProto(string filename)
    {
        string path = System.IO.Path.Combine(DirDefine.DBGLOG_DIR, filename);
        return System.IO.File.Exists(path) ? System.IO.File.ReadAllBytes(path) : null;
    }

    /// <summary>
    /// Counts real actors only, not dummies or pooled dummy roots.
    /// </summary>
    public int GetActorCount()
    {
        return actors.Count;
    }
}
