/*
 * Owns the single Lua state and the host side of its lifecycle: Init creates the state, StartLua
 * runs Boot.lua and binds the Lua UpdateLua entry point together with the LuaFunSet wrappers, and
 * UpdateLua is meant to be called every frame to drive Lua at a fixed step. Scripts live under the
 * LuaScript/ root and are read as text from StreamingAssets outside release builds, or as bytes
 * from the VFS in release builds. Init must come before every other call, because each of them
 * uses the state it creates.
 */
using UnityEngine;
using LuaInterface;

public class LuaManager : Singleton<LuaManager>
{
    private const string LUA_SCRIPT_ROOT = "LuaScript/";

    private LuaState luaState;
    private LuaFunction updateFunction;

    /// <summary>
    /// Frame time accumulated since the last Lua tick; UpdateLua subtracts one step per tick and
    /// caps what remains.
    /// </summary>
    private float luaUpdateDeltaTime;

    public LuaManager()
    {
    }

    public void Init()
    {
        luaState = new LuaState();
    }

    public object[] DoString(string str)
    {
        return luaState.DoString(str, "chunk");
    }

    public LuaState GetLuaState()
    {
        return luaState;
    }

    /// <summary>
    /// Compiles a script without running it and returns the chunk as a function, or null when the
    /// file is missing or empty. Unlike DoFile it uses the full relative name as the chunk name and
    /// logs nothing on failure.
    /// </summary>
    public LuaFunction LoadFile(string filename)
    {
        string scriptPath = LUA_SCRIPT_ROOT + filename;
        bool useStreamingAssets = !BuildSetting.ReleaseMode;

        if (useStreamingAssets)
        {
            string str = BaseHelper.ReadStreamingAssetText(scriptPath);

            if (!string.IsNullOrEmpty(str))
            {
                return luaState.LoadString(str, filename);
            }
        }
        else
        {
            byte[] buffer = VFSManager.Ins.ReadBytes(scriptPath);

            if (buffer != null)
            {
                return luaState.LoadBuffer(buffer, filename);
            }
        }

        return null;
    }

    public object[] DoFile(string filename)
    {
        string scriptPath = LUA_SCRIPT_ROOT + filename;
        // Only the bare file name becomes the chunk name that Lua shows in its error messages.
        string fname = System.IO.Path.GetFileName(filename);
        bool useStreamingAssets = !BuildSetting.ReleaseMode;

        if (useStreamingAssets)
        {
            string str = BaseHelper.ReadStreamingAssetText(scriptPath);
            // Here only null counts as missing, so an empty text file is still executed.
            if (str != null)
            {
                return luaState.DoString(str, fname);
            }
        }
        else
        {
            byte[] buffer = VFSManager.Ins.ReadBytes(scriptPath);
            if (buffer != null)
            {
                return luaState.DoBuffer(buffer, fname, null);
            }
        }

        Debug.LogWarning("Load Lua Failed: " + filename);
        return null;
    }

    public void UpdateLua()
    {
        if (updateFunction == null)
        {
            return;
        }

        // Example with a 0.033 step: frames of 0.016 reach 0.032 with no tick, and the next brings
        // 0.048, which ticks once and leaves 0.015. After a 0.2 hitch one tick runs and the 0.167
        // left over is clamped to 0.033, so at most one tick runs per frame and the backlog never
        // exceeds one step.
        luaUpdateDeltaTime += Time.deltaTime;

        float fixLuaUpdateUnit = SystemUtils.GetMaxUpdateDeltaTime();

        if (luaUpdateDeltaTime < fixLuaUpdateUnit)
        {
            return;
        }

        luaUpdateDeltaTime -= fixLuaUpdateUnit;
        if (luaUpdateDeltaTime > fixLuaUpdateUnit)
        {
            luaUpdateDeltaTime = fixLuaUpdateUnit;
        }

        // Positions are synced only on frames that tick, right before the Lua update runs.
        ActorManager.Ins.SyncActorPosition();
        updateFunction.Call();
    }

    public void StartLua()
    {
        GameLog.Procedure(string.Format("LuaManager: start lua"));
        float startTime = Time.realtimeSinceStartup;

        DoFile("Boot.lua"); //启动lua虚拟机

        // Lookups must follow DoFile, because Boot.lua is what defines the globals; if UpdateLua
        // is missing, updateFunction stays null and UpdateLua returns early on every frame.
        updateFunction = luaState.GetFunction("UpdateLua");
        if (updateFunction == null)
        {
            Debug.LogWarning("Can't find lua function: UpdateLua");
        }

        LuaFunSet.Init();

        GameLog.Procedure(string.Format("LuaManager: load cost time={0} s", Time.realtimeSinceStartup - startTime));
    }
}
