/*
 * Relays power-up pickups to the Lua callbacks registered as PowerupPickedUp, using LuaEventBase's
 * shared table and handler.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    public class PowerUpPickedUpEvent : LuaEventBase<Simulation.PowerUpPickedUpEvent>
    {
        /// <summary>
        /// These keys cover the collector, the power-up entity, the location name, the target
        /// position and the action attributes.
        /// </summary>
        public const string kCollectingEntity = "collectingEntity";        
        public const string kPowerUpEntity = "powerUpEntity";                
        public const string kLocationName = "locationName";
        public const string kTargetPosition = "targetPosition";        
        public const string kActionAttributes = "actionAttributes";

        protected override ScriptEventTypes ScriptFiringType
        {
            // The enum member is spelled PowerupPickedUp, which differs in case from the class
            // name.
            [MethodImpl(MethodImplOptions.NoInlining)] get => ScriptEventTypes.PowerupPickedUp;
        }

        /// <summary>
        /// Writes no keys, so callbacks receive the existing context table.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void PopulateTableData(Simulation.PowerUpPickedUpEvent ev)
        {
        }
    }
}
