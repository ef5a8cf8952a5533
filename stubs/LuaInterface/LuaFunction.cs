// Stand-in for uLua's LuaFunction: a MoonSharp closure called with C# arguments.
using MoonSharp.Interpreter;

namespace LuaInterface
{
    public class LuaFunction
    {
        internal readonly DynValue function;
        readonly string chunkName;

        internal LuaFunction(DynValue function, string chunkName = null)
        {
            this.function = function;
            this.chunkName = chunkName;
        }

        // Returns every Lua result (numbers as double); an empty array when there is none.
        public object[] Call(params object[] args)
        {
            Script script = function.Function.OwnerScript;
            object[] a = args ?? new object[0];
            return LuaState.Guard(chunkName, () => LuaState.ToArray(script.Call(function, a)));
        }
    }
}
