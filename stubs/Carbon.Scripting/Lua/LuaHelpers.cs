// Stands in for the absent engine: protected calls of script callbacks.
using System;

namespace Carbon.Scripting.Lua
{
    [Flags]
    public enum CallFlags
    {
        AllowLuaTracebackErrors = 1
    }

    public static class LuaHelpers
    {
        // Runs the callback with the table as its one argument; a Lua error is printed and the
        // caller goes on. Returns false when the callback raised an error.
        public static bool PCallResumable(LuaClosure closure, CallFlags flags, LuaTable data)
        {
            try
            {
                closure.Invoke(data);
                return true;
            }
            catch (LuaInterpreterException e)
            {
                var message = e.Message;
                var stack = (e.InnerException as MoonSharp.Interpreter.InterpreterException)?.CallStack;
                if ((flags & CallFlags.AllowLuaTracebackErrors) != 0 && stack != null)
                {
                    foreach (var frame in stack)
                    {
                        message += "\n    in " + (frame.Name ?? "?");
                    }
                }
                closure.State.Print(message);
                return false;
            }
        }
    }
}
