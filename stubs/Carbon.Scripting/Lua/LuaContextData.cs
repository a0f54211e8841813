// Stands in for the absent engine: what the sim tells Lua about the call it is about to make.
using System;

namespace Carbon.Scripting.Lua
{
    public class LuaContextData
    {
        public object CurrentEntity;
        public ulong CurrentTickCount;
        public object TriggeringEntity;
        public string ContextName;
        public Guid ContextID;
    }
}
