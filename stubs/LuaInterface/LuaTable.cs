// Stand-in for uLua's LuaTable: a MoonSharp table read and written by key.
using System.Collections;
using System.Collections.Generic;
using MoonSharp.Interpreter;

namespace LuaInterface
{
    public class LuaTable
    {
        internal readonly Table table;

        internal LuaTable(Table table)
        {
            this.table = table;
        }

        public object this[object key]
        {
            get { return LuaState.ToObject(table.Get(DynValue.FromObject(table.OwnerScript, key))); }
            set { table.Set(DynValue.FromObject(table.OwnerScript, key), DynValue.FromObject(table.OwnerScript, value)); }
        }

        // Every non-nil value of the table (array and hash parts alike).
        public ICollection Values
        {
            get
            {
                List<object> values = new List<object>();
                foreach (TablePair p in table.Pairs)
                    if (!p.Value.IsNil()) values.Add(LuaState.ToObject(p.Value));
                return values;
            }
        }
    }
}
