// Stand-in for uLua's LuaState: a MoonSharp Script with uLua's print and luanet.import_type.
using System;
using System.Reflection;
using System.Text;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace LuaInterface
{
    // A Lua error; the message names the chunk where it happened.
    public class LuaException : Exception
    {
        public LuaException(string message, Exception inner) : base(message, inner) { }
    }

    public class LuaState
    {
        internal readonly Script script;

        static LuaState()
        {
            // C# values of any type reach Lua as userdata; Lua functions and tables reach
            // LuaFunction/LuaTable parameters as those classes, and go back to Lua unwrapped.
            UserData.RegistrationPolicy = new LuaRegistrationPolicy();
            CustomConvertersCollection conv = Script.GlobalOptions.CustomConverters;
            conv.SetScriptToClrCustomConversion(DataType.Function, typeof(LuaFunction), v => new LuaFunction(v));
            conv.SetScriptToClrCustomConversion(DataType.Table, typeof(LuaTable), v => new LuaTable(v.Table));
            conv.SetClrToScriptCustomConversion(typeof(LuaFunction), (s, o) => ((LuaFunction)o).function);
            conv.SetClrToScriptCustomConversion(typeof(LuaTable), (s, o) => DynValue.NewTable(((LuaTable)o).table));
        }

        public LuaState()
        {
            script = new Script();
            script.Options.DebugPrint = s => UnityEngine.Debug.Log(s);
            Table luanet = new Table(script);
            luanet["import_type"] = (Func<string, DynValue>)ImportType;
            script.Globals["luanet"] = luanet;
        }

        // Finds the type by full name in every loaded assembly (the game assembly loads late).
        static DynValue ImportType(string name)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = asm.GetType(name, false);
                if (t != null)
                    return UserData.CreateStatic(t);
            }
            return DynValue.Nil;
        }

        public object[] DoString(string chunk, string chunkName)
        {
            return LoadString(chunk, chunkName).Call();
        }

        public object[] DoBuffer(byte[] chunk, string chunkName, LuaTable env)
        {
            return Load(Decode(chunk), chunkName, env).Call();
        }

        public LuaFunction LoadString(string chunk, string name)
        {
            return Load(chunk, name, null);
        }

        public LuaFunction LoadBuffer(byte[] buffer, string name)
        {
            return Load(Decode(buffer), name, null);
        }

        // Global function by name, or null when the global is not a Lua function.
        public LuaFunction GetFunction(string name)
        {
            DynValue v = script.Globals.Get(name);
            return v.Type == DataType.Function ? new LuaFunction(v, null) : null;
        }

        LuaFunction Load(string code, string name, LuaTable env)
        {
            return Guard(name, () => new LuaFunction(script.LoadString(code, env == null ? null : env.table, name), name));
        }

        static string Decode(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
        }

        internal static T Guard<T>(string chunk, Func<T> body)
        {
            try
            {
                return body();
            }
            catch (InterpreterException e)
            {
                string msg = e.DecoratedMessage ?? e.Message;
                if (chunk != null && !msg.Contains(chunk))
                    msg = chunk + ": " + msg;
                throw new LuaException(msg, e);
            }
        }

        // Lua value as uLua hands it to C#: numbers as double, tables/functions wrapped.
        internal static object ToObject(DynValue v)
        {
            switch (v.Type)
            {
                case DataType.Nil:
                case DataType.Void: return null;
                case DataType.Table: return new LuaTable(v.Table);
                case DataType.Function: return new LuaFunction(v);
                case DataType.Tuple: return v.Tuple.Length > 0 ? ToObject(v.Tuple[0]) : null;
                default: return v.ToObject();
            }
        }

        internal static object[] ToArray(DynValue v)
        {
            if (v.Type == DataType.Void) return new object[0];
            if (v.Type != DataType.Tuple) return new object[] { ToObject(v) };
            object[] r = new object[v.Tuple.Length];
            for (int i = 0; i < r.Length; ++i) r[i] = ToObject(v.Tuple[i]);
            return r;
        }
    }
}
