// Stands in for the absent engine: a Lua error (syntax or run time) raised while C# calls into Lua.
using System;
using MoonSharp.Interpreter;

namespace Carbon.Scripting.Lua
{
    public class LuaInterpreterException : Exception
    {
        public LuaInterpreterException(InterpreterException inner)
            : base(inner.DecoratedMessage ?? inner.Message, inner)
        {
        }
    }
}
