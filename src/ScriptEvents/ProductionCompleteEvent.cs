/*
 * Relays entity-produced events to the Lua callbacks registered as ProductionComplete, through
 * LuaEventBase's subscription and dispatch.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;
using Carbon.Tech;

namespace Carbon.Simulation.ScriptEvents
{
    public class ProductionCompleteEvent:LuaEventBase<EntityProducedEvent>
    {
        /// <summary>
        /// Scripts read the producer, the produced entity, the blueprint and the triggering
        /// commander under these keys.
        /// </summary>
        public const string kProducer = "producer";
        public const string kProducedEntity = "producedEntity";
        public const string kBlueprint = "blueprint";
        public const string kTriggeringCommander = "triggeringCommander";

        protected override ScriptEventTypes ScriptFiringType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => ScriptEventTypes.ProductionComplete;
        }

        /// <summary>
        /// Adds nothing to the table before the base handler runs the callbacks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void PopulateTableData(EntityProducedEvent ev)
        {
        }
    }
}
