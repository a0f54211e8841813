// Stands in for the absent engine: a compiled mission script. Its source runs once when it is
// loaded and defines the global function Init, which the sim calls.
using System;
using MoonSharp.Interpreter;

namespace Carbon.Scripting.Lua
{
    public sealed class LuaScript
    {
        private const string kInitName = "Init";

        [Flags]
        public enum Config
        {
            Debug = 1
        }

        public LuaScript(string source, Config scriptConfig)
        {
            Environment = LuaState.NewScript();
            ScriptConfig = scriptConfig;
            var env = new LuaEnv(Environment);
            env.ExecuteString(source);
            Init = env.GetGlobalClosure(kInitName);
        }

        public Script Environment { get; }

        public Config ScriptConfig { get; }

        public LuaClosure Init { get; }
    }
}
