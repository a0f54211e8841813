/*
 * Looks up the Lua callbacks for a script event type, returning a bool and giving the callbacks
 * through the out collection.
 */
using Carbon.Core.Collections;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    public delegate bool CallbackProviderDelegate(ScriptEventTypes scriptEventType, out Collection<LuaClosure> callbacks);
}
