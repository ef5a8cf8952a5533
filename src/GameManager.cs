/*
 * Runs the top-level procedure state machine: game, auto-patch and relogin. Event listeners only
 * set nextState, and Update applies at most one transition per frame, then pumps sockets, Lua and
 * resources while in the game state. In release mode, config init in Awake and version init in
 * Start report non-zero codes through GameVersionInitFailed instead of starting the game. Update
 * also counts frames and derives an FPS figure.
 */
using System;
using UnityEngine;
public class GameManager : MonoBehaviourX
{
    
    /// <summary>
    /// gameFrame counts Update calls since startup. fps is the number of frames counted in the last
    /// window of just over one second.
    /// </summary>
    public static uint gameFrame { get { return _gameFrame; } }
    public static uint fps { get { return _fps; } }
    
    static uint _gameFrame = 0;
    static uint _fpsCount = 0;
    static float _lastTime = 0;
    static uint _fps = 0;

    private int initRetCode = 0;

    /// <summary>
    /// Both fields start as GPS_GAME, so no transition runs on the first frame. Start either
    /// launches the game directly or sets both to GPS_AUTO_PATCH.
    /// </summary>
    GameProcedureState currentState = GameProcedureState.GPS_GAME;
    GameProcedureState nextState = GameProcedureState.GPS_GAME;
    
    // == Singleton
    GameManager()
    {
        // The last constructed instance becomes Ins.
        instance = this;
    }
    static GameManager instance = null;
    public static GameManager Ins
    {
        get
        {
            return instance;
        }
    }
    // == Singleton

    void Awake()
    {
        if (BuildSetting.ReleaseMode)
        {
            // The code is only stored here. It is reported from Start, after scene objects' Awake
            // methods, where listeners are registered, have run.
            initRetCode = VfsHelper.InitConfig();
        }
    }

    void Start()
    {
        // init lua manager
        LuaManager.Ins.Init();

        // 游戏中不用检查加载，直接使用资源加载系统
        VfsManagerEditorHelper.SetupEditorHelper();

        // add listener
        scope.Listen("SwitchToAutoPatchProcedure", (object[] args) =>
        {
            nextState = GameProcedureState.GPS_AUTO_PATCH;
            GameLog.Procedure("GameManager: Prepare switch to autoPatch procedure...");
        });

        scope.Listen("VersionUpdateFinished", (object[] args) =>
        {
            nextState = GameProcedureState.GPS_GAME;
            GameLog.Procedure("GameManager: Prepare switch to game procedure...");
        });

        scope.Listen("SwitchToRelogin", (object[] args) =>
        {
            nextState = GameProcedureState.GPS_RELOGIN;
            GameLog.Procedure("GameManager: Prepare switch to relogin procedure...");
        });

        if (BuildSetting.ReleaseMode)
        {
            
            if (initRetCode != 0)
            {
                // A non-zero config code is passed to the UI, and version init and game logic are
                // skipped.
                Eventer.Fire("GameVersionInitFailed", new object[] { initRetCode });
                return;
            }


            int rootInitRet = VfsHelper.InitVersion();
            if (rootInitRet == 0)
            {
                if (BuildSetting.FirstRunCheckVersionUpdate)
                {
                    // Setting both fields to the same value keeps Update from running
                    // PrepareAutoPatch again on top of the _EnterAutoPatch call below.
                    currentState = GameProcedureState.GPS_AUTO_PATCH;
                    nextState = GameProcedureState.GPS_AUTO_PATCH;
                    _EnterAutoPatch();
                }
                else
                {
                    GameLog.Procedure("GameManager: Not FirstRunCheckVersionUpdate, start immediate...");
                    StartGameLogic();
                }
            }
            else
            {
                Eventer.Fire("GameVersionInitFailed", new object[] { rootInitRet });
            }
        }
        else
        {
            GameLog.Procedure("GameManager: Not Release Version, start immediate...");
            StartGameLogic();
        }
    }

    void Update()
    {
        _gameFrame++;
        _fpsCount++;
        // The window restarts whenever more than one second of real time has passed. For example,
        // 61 Update calls within the window give fps 61.
        if (Time.realtimeSinceStartup > _lastTime + 1.0f)
        {
            _lastTime = Time.realtimeSinceStartup;
            _fps = _fpsCount;
            _fpsCount = 0;
        }

        if (nextState != currentState)
        {
            currentState = nextState;

            if (currentState == GameProcedureState.GPS_GAME)
            {
                GameLog.Procedure("GameManager: Update switch to game state...");
                StartGameLogic();
            }
            else if (currentState == GameProcedureState.GPS_AUTO_PATCH)
            {
                PrepareAutoPatch();
            }
            else if (currentState == GameProcedureState.GPS_RELOGIN)
            {
                // Relogin clears the environment, then points back to GPS_GAME. The next frame's
                // transition then calls StartGameLogic.
                _ClearEnv();
                nextState = GameProcedureState.GPS_GAME;
            }
        }
        // Network, Lua and resource pumping run only in the game state, so they pause during
        // auto-patch.
        if (currentState == GameProcedureState.GPS_GAME)
        {
            BaseSocketManager.Update();
            LuaManager.Ins.UpdateLua();
            ResourceMgr.Update();
        }
    }

    /// <summary>
    /// Packages are loaded before UI resources and Lua start. In non-release mode the package step
    /// is skipped.
    /// </summary>
    void StartGameLogic()
    {
        GameLog.Procedure("StartGameLogic...");
        
        if (BuildSetting.ReleaseMode)
        {
            // 加载所有默认需要加载的包
            VFSManager.Ins.LoadAllPackage();
            ResourceMgr.Ins.LoadAllPackage();
        }

        // 加载UI资源
        UIRes.Ins.LoadResource();

        // lua启动
        LuaManager.Ins.StartLua();
    }

    /// <summary>
    /// Used when switching into auto-patch from a running game: the environment is torn down before
    /// the patch UI is raised.
    /// </summary>
    void PrepareAutoPatch()
    {
        _ClearEnv();
        _EnterAutoPatch();
    }

    /// <summary>
    /// Hides the handle mask panel, loads the "Empty" level, fires GameShutdown, then clears logic
    /// UI, pending async loads and socket state.
    /// </summary>
    void _ClearEnv()
    {
        // disable touch input
        GameObject obj = GameObjectHelper.Find("_ROOT/_UI_ROOT/_HANDLE_MASK_PANEL", true);
        if (obj != null)
        {
            NGUITools.SetActive(obj, false);
        }

        Application.LoadLevel(@"Empty");

        // clear 
        Eventer.Fire("GameShutdown");
        UIHelper.ClearAllLogicUI();
        ResourceMgr.ClearAsyncLoad();
        BaseSocketManager.Reset();
    }

    void _EnterAutoPatch()
    {
        // ui加载依赖Config
        ResourceMgr.Ins.LoadAllPackage();
        // AutoPatchUI's handler for this event loads its panel.
        Eventer.Fire("EnterVersionCheck");
    }
}
