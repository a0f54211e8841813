/*
 * Relays lifetime stage changes of Sim entities to the Lua callbacks registered as
 * EntityLifetimeChanged, via LuaEventBase's handler.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    public class EntityLifetimeStageEvent : LuaEventBase<Simulation.EntityLifetimeStageEvent<Sim>>
    {
        /// <summary>
        /// The constant name says UpdateEntity, but scripts see the key "updatedEntity".
        /// </summary>
        public const string kUpdateEntity = "updatedEntity";
        public const string kNewStage = "newStage";
        public const string kPreviousStage = "previousStage";

        protected override ScriptEventTypes ScriptFiringType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => ScriptEventTypes.EntityLifetimeChanged;
        }

        /// <summary>
        /// Leaves the table unchanged before the callbacks run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void PopulateTableData(Simulation.EntityLifetimeStageEvent<Sim> ev)
        {
        }
    }
}
