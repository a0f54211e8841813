/*
 * A Lua-backed event set up with a Lua environment, an event system, a callback lookup and a run
 * delegate, then shut down.
 */
using Carbon.Core.Events;
using Carbon.Scripting.Lua;

namespace Carbon.Simulation.ScriptEvents
{
    public interface ILuaEvent
    {
        void Initialize(LuaEnv env, IEventSystem eventSystem, CallbackProviderDelegate callbackProvider, RunDelegate runDelegate);
        void Shutdown();
    }
}
