// Stands in for the absent engine: reads a value that came back from Lua as a table.
namespace Carbon.Scripting.Lua.Serialization
{
    public static class LuaValueExtensions
    {
        public static LuaTable AsTable(this object value, LuaEnv luaEnv)
        {
            var luaValue = value as LuaValue;
            return value as LuaTable ?? (luaValue?.ValueType == LuaValueType.Table ? luaValue.CastValue<LuaTable>() : null);
        }
    }
}
