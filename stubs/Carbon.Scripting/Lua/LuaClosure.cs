// Stands in for the absent engine: a Lua function held by C#. One wrapper per function and script,
// numbered in the order the functions first reach C#, so its hash is the same on every peer.
using MoonSharp.Interpreter;

namespace Carbon.Scripting.Lua
{
    public sealed class LuaClosure
    {
        internal LuaClosure(LuaState state, Closure function, int closureId)
        {
            State = state;
            Function = function;
            ClosureId = closureId;
        }

        internal LuaState State { get; }

        internal Closure Function { get; }

        public int ClosureId { get; }

        public bool IsValid { get; internal set; } = true;

        public object Invoke(params object[] arguments)
        {
            var values = new DynValue[arguments.Length];
            for (var i = 0; i < arguments.Length; ++i)
            {
                values[i] = LuaInterop.ToLua(arguments[i]);
            }
            return LuaInterop.ToClr(Call(values));
        }

        internal DynValue Call(params DynValue[] arguments)
        {
            try
            {
                return Function.Call(arguments);
            }
            catch (InterpreterException e)
            {
                throw new LuaInterpreterException(e);
            }
        }

        public override int GetHashCode()
        {
            return ClosureId;
        }
    }
}
