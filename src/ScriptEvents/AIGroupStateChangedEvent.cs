/*
 * Forwards AI group state changes to the Lua callbacks registered under the
 * AIGroupStateChangedEvent firing type, using LuaEventBase's subscription and dispatch.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    public class AIGroupStateChangedEvent : LuaEventBase<Simulation.AIGroupStateChangedEvent>
    {
        /// <summary>
        /// These are the keys by which Lua scripts would look up this event's fields in the context
        /// table.
        /// </summary>
        public const string kAIGroup = "aigroup";
        public const string kPrincipal = "principal";

        protected override ScriptEventTypes ScriptFiringType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => ScriptEventTypes.AIGroupStateChangedEvent;
        }

        /// <summary>
        /// Leaves the context table untouched before the base handler runs the callbacks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void PopulateTableData(Simulation.AIGroupStateChangedEvent ev)
        {
        }
    }
}
