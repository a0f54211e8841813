/*
 * Runs a collection of Lua closures with one Lua table of data.
 */
using Carbon.Core.Collections;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    public delegate void RunDelegate(Collection<LuaClosure> callbacks, LuaTable data);
}
