// Stands in for the absent engine: a Lua table seen from C#. Keys and values convert as in
// LuaInterop; the getter is dynamic so that a read converts to whatever type the caller expects.
using MoonSharp.Interpreter;

namespace Carbon.Scripting.Lua
{
    public sealed class LuaTable
    {
        public LuaTable()
            : this(new Table(null))
        {
        }

        public LuaTable(LuaEnv luaEnv)
            : this(new Table(luaEnv.State.Script))
        {
        }

        // MoonSharp sizes its tables itself; the size hints are not needed.
        public LuaTable(int arraySize, int hashSize)
            : this()
        {
        }

        internal LuaTable(Table table)
        {
            Table = table;
        }

        internal Table Table { get; }

        public static LuaTable Create(LuaEnv luaEnv)
        {
            return new LuaTable(luaEnv);
        }

        public dynamic this[object key]
        {
            get { return LuaInterop.ToClr(Table.Get(LuaInterop.ToLua(key))); }
            set { Table.Set(LuaInterop.ToLua(key), LuaInterop.ToLua((object)value)); }
        }

        public int Length
        {
            get { return Table.Length; }
        }

        public void Clear()
        {
            Table.Clear();
        }

        public void Set<TKey, TValue>(TKey key, TValue value)
        {
            Table.Set(LuaInterop.ToLua(key), LuaInterop.ToLua(value));
        }

        public void SetFieldValue(string key, LuaValue value)
        {
            Table.Set(key, value.Value);
        }

        public LuaValue GetFieldValue(string key)
        {
            return new LuaValue(Table.Get(key));
        }

        public T GetFieldValueCasted<T>(string key)
        {
            return (T)LuaInterop.ToClr(Table.Get(key), typeof(T));
        }
    }
}
