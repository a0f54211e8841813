/*
 * Relays custom NIS events to the Lua callbacks registered as NISCustomEvent. The class is
 * internal, so only its own assembly can create it.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    internal class NISCustomEvent : LuaEventBase<Simulation.NISCustomEvent>
    {
        /// <summary>
        /// Scripts read the event name and the viewing commanders under these keys.
        /// </summary>
        public const string kCustomEventName = "eventName";
        public const string kViewingCommanders = "viewingCommanders";

        protected override ScriptEventTypes ScriptFiringType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => ScriptEventTypes.NISCustomEvent;
        }

        /// <summary>
        /// Adds nothing to the context table before dispatch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void PopulateTableData(Simulation.NISCustomEvent ev)
        {
        }
    }
}
