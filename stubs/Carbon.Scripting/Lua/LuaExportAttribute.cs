// Stands in for the absent engine: marks the members that the Lua bindings expose to scripts.
using System;

namespace Carbon.Scripting.Lua
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class LuaExportAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class LuaExportHideMemberAttribute : Attribute
    {
        public LuaExportHideMemberAttribute(string memberName)
        {
            MemberName = memberName;
        }

        public string MemberName { get; }
    }
}
