/*
 * Forwards group ability state transitions to the Lua callbacks registered as AbilityStateChanged,
 * using the handler that LuaEventBase subscribes.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Events;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    public class AbilityStateTransitionEvent : LuaEventBase<GroupAbilityStateTransitionEvent>
    {
        protected override ScriptEventTypes ScriptFiringType
        {
            // The firing type name differs from the event name, so scripts register under
            // AbilityStateChanged.
            [MethodImpl(MethodImplOptions.NoInlining)] get => ScriptEventTypes.AbilityStateChanged;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void PopulateTableData(GroupAbilityStateTransitionEvent ev)
        {
        }
    }
}
