/*
 * Relays changes of attack or move target nomination to the Lua callbacks registered as
 * TargetNominationChanged, via LuaEventBase.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    public class TargetNominationChangedEvent : LuaEventBase<Simulation.TargetNominationChangedEvent>
    {
        /// <summary>
        /// These keys name the attacker, its attack target and its move target.
        /// </summary>
        public const string kAttackingEntity = "attackingEntity";
        public const string kAttackTarget = "attackTarget";
        public const string kMoveTarget = "moveTarget";

        protected override ScriptEventTypes ScriptFiringType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => ScriptEventTypes.TargetNominationChanged;
        }

        /// <summary>
        /// Writes nothing, so callbacks see the base context table as it is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void PopulateTableData(Simulation.TargetNominationChangedEvent ev)
        {
        }
    }
}
