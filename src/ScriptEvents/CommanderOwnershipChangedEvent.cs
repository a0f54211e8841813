/*
 * Relays ownership changes of Sim entities between commanders to the Lua callbacks registered as
 * CommanderOwnershipChanged, via LuaEventBase.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    public class CommanderOwnershipChangedEvent : LuaEventBase<Simulation.CommanderOwnershipChangedEvent<Sim>>
    {
        /// <summary>
        /// These keys name the owned entity and the commanders after and before the change.
        /// </summary>
        public const string kOwnedEntity = "ownedEntity";
        public const string kNewCommander = "newCommander";
        public const string kOldCommander = "oldCommander";

        protected override ScriptEventTypes ScriptFiringType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => ScriptEventTypes.CommanderOwnershipChanged;
        }

        /// <summary>
        /// Adds no fields, so the base handler passes the existing context table to the callbacks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void PopulateTableData(Simulation.CommanderOwnershipChangedEvent<Sim> ev)
        {
        }
    }
}
