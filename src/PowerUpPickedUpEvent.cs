/*
 * A pooled external event that records a pickup. It holds the power-up entity, its action
 * attributes, the collecting entity, a location name and a target position. GetEvent reserves an
 * instance and fills all five properties. OnEventReleased resets each one to null or default.
 * Clone throws, so each instance exists only as the one GetEvent reserved.
 */
#region ========================================================================================================================================================================================

using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Simulation.Data;

#endregion ========================================================================================================================================================================================

namespace Carbon.Simulation
{
    public sealed class PowerUpPickedUpEvent : ExternalEvent<PowerUpPickedUpEvent>
    {
        public Entity<Sim> PowerUpEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Entity<Sim> CollectingEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public PowerUpActionAttributes PowerUpAttributes { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public string LocationName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Target<Sim> Position { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Any attempt to copy this event throws InvalidOperationException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override PowerUpPickedUpEvent Clone() => throw new InvalidOperationException();

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Every property is cleared here, so no entity, attributes object or string stays
            // referenced by an idle pooled instance.
            PowerUpEntity = null;
            CollectingEntity = null;
            PowerUpAttributes = null;
            LocationName = null;
            Position = default;
        }

        /// <summary>
        /// The argument order differs from the property order: the attributes come second and the
        /// collecting entity third.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PowerUpPickedUpEvent GetEvent(Entity<Sim> powerUpEntity, PowerUpActionAttributes powerUpAttributes, Entity<Sim> collectingEntity, string locationName, Target<Sim> position)
        {
            var powerUpPickedUpEvent = BasePoolManager<PowerUpPickedUpEvent>.Pool.Reserve();
            powerUpPickedUpEvent.PowerUpEntity = powerUpEntity;
            powerUpPickedUpEvent.CollectingEntity = collectingEntity;
            powerUpPickedUpEvent.PowerUpAttributes = powerUpAttributes;
            powerUpPickedUpEvent.LocationName = locationName;
            powerUpPickedUpEvent.Position = position;
            return powerUpPickedUpEvent;
        }
    }
}
