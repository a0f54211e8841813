/*
 * Relays status effect triggers on Sim entities to the Lua callbacks registered as
 * StatusEffectTrigger, via LuaEventBase.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Events;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    public class StatusEffectTriggerEvent : LuaEventBase<Simulation.StatusEffectTriggerEvent<Sim>>
    {
        /// <summary>
        /// Scripts read the affected entity, the effect attributes and the effect state under these
        /// keys.
        /// </summary>
        public const string kAffectedEntity = "affectedEntity";
        public const string kEffectAttributes = "effectAttributes";
        public const string kStatusEffectState = "statusEffectState";

        protected override ScriptEventTypes ScriptFiringType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => ScriptEventTypes.StatusEffectTrigger;
        }

        /// <summary>
        /// Leaves the context table unchanged before the callbacks are dispatched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void PopulateTableData(Simulation.StatusEffectTriggerEvent<Sim> ev)
        {
        }
    }
}
