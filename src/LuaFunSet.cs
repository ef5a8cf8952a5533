/*
 * Caches handles to four global Lua functions and wraps each in a typed C# call, so game code can
 * read actor health and shield rates, raise named events and push actor positions into Lua. Init
 * must run after the Lua state has loaded the script that defines those globals; until then the
 * cached handles are unset. Each wrapper packs its arguments into a flat object array because Lua
 * receives them positionally.
 */
using System.Collections.Generic;
using LuaInterface;

public static class LuaFunSet
{
    private static LuaFunction getActorHpRate;
    private static LuaFunction getActorShieldRate;
    private static LuaFunction fireEvent;
    private static LuaFunction setActorsPosition;

    public static double GetActorHpRate(double id)
    {
        // The cast expects the first return value boxed as a double, so a Lua function returning
        // another type throws InvalidCastException and one returning nothing fails on the index.
        object[] param = new object[] { id };
        object[] rv = getActorHpRate.Call(param);
        return (double)rv[0];
    }

    public static double GetActorShieldRate(double id)
    {
        object[] param = new object[] { id };
        object[] rv = getActorShieldRate.Call(param);
        return (double)rv[0];
    }

    public static void FireEvent(string name, object[] arg = null)
    {
        // With no extra arguments only the name is sent; otherwise the name is prepended, so
        // FireEvent("hit", {5, 2}) builds the three-element array ("hit", 5, 2).
        if (arg == null)
            fireEvent.Call(name);
        else
        {
            int length = arg.Length + 1;
            object[] param = new object[length];
            param[0] = name;
            for (int i = 0; i < arg.Length; ++i)
            {
                param[i + 1] = arg[i];
            }
            fireEvent.Call(param);
        }
    }

    public static void SetActorsPosition(List<SyncActPos> posList)
    {
        int len = posList.Count;

        if (len > 0)
        {
            // Each actor fills four consecutive slots (id, x, y, z), so two actors give an
            // eight-element array that Lua reads in strides of four; an empty list skips the call
            // entirely.
            object[] param = new object[len * 4];
            for (int i = 0; i < len; ++i)
            {
                SyncActPos actPos = posList[i];
                UnityEngine.Vector3 pos = actPos.pos;
                int dst = i * 4;
                param[dst++] = actPos.id;
                param[dst++] = (double)pos.x;
                param[dst++] = (double)pos.y;
                param[dst++] = (double)pos.z;
            }
            setActorsPosition.Call(param);
        }
    }

    /// <summary>
    /// Called by LuaManager.StartLua right after Boot.lua runs, since only then are these globals
    /// defined.
    /// </summary>
    public static void Init()
    {
        LuaState state = LuaManager.Ins.GetLuaState();
        fireEvent = state.GetFunction("CSharpFireEvent");
        getActorHpRate = state.GetFunction("GetActorHpRate");
        getActorShieldRate = state.GetFunction("GetActorShieldRate");
        setActorsPosition = state.GetFunction("SetActorsPosition");
    }
}
