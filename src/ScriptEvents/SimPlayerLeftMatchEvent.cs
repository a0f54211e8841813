/*
 * Exposes a player-left-match event to Lua scripts. It reports the PlayerLeftMatchEvent script
 * type and copies the event's commander entity into the context table.
 */
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    public class SimPlayerLeftMatchEvent : LuaEventBase<PlayerLeftMatchEvent<Sim>>
    {
        /// <summary>
        /// Key under which scripts find the commander entity in the context table.
        /// </summary>
        public const string kCommanderEntity = "commanderEntity";

        protected override ScriptEventTypes ScriptFiringType => ScriptEventTypes.PlayerLeftMatchEvent;

        public override void PopulateTableData(PlayerLeftMatchEvent<Sim> ev)
        {
            mContextTable.Set(kCommanderEntity, ev.CommanderEntity);
        }
    }
}
