/*
 * Relays NIS state changes to the Lua callbacks registered as NISStateChangedEvent, through
 * LuaEventBase's subscription.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    public class NISStatusChangedEvent : LuaEventBase<NISStateChangedEvent>
    {
        /// <summary>
        /// Scripts read the NIS under "nis" and its new state under "state".
        /// </summary>
        public const string kNISName = "nis";
        public const string kNewNISState = "state";

        protected override ScriptEventTypes ScriptFiringType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => ScriptEventTypes.NISStateChangedEvent;
        }

        /// <summary>
        /// Leaves the context table as it is before callbacks run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void PopulateTableData(NISStateChangedEvent ev)
        {
        }
    }
}
