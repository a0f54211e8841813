/*
 * Reports a new active capacity for an owner's inventory in a pooled external event. The int
 * overload converts its value to Real and passes it to the Real overload, which fills a pooled
 * instance. Clone fetches another pooled instance with the same values for CloneTo. Releasing the
 * event sets all three properties back to their defaults.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class InventoryActiveCapChangedEvent : ExternalEvent<InventoryActiveCapChangedEvent>
    {
        public Entity<Sim> InventoryOwner
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        public InventoryCapacityAttributes InventoryAttributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        public Real NewActiveCap
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static InventoryActiveCapChangedEvent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override InventoryActiveCapChangedEvent Clone()
        {
            // The copy is filled through GetEvent with this event's owner, attributes and capacity
            // before CloneTo completes it.
            return this.CloneTo(GetEvent(InventoryOwner, InventoryAttributes, NewActiveCap));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static InventoryActiveCapChangedEvent GetEvent(Entity<Sim> inventoryOwner, InventoryCapacityAttributes inventoryAttributes, int newActiveCap)
        {
            // Example: a capacity of 50 becomes Real 50 here, so both overloads fill the event the
            // same way.
            return GetEvent(inventoryOwner, inventoryAttributes, (Real)newActiveCap);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static InventoryActiveCapChangedEvent GetEvent(Entity<Sim> inventoryOwner, InventoryCapacityAttributes inventoryAttributes, Real newActiveCap)
        {
            InventoryActiveCapChangedEvent newEvent;
            // When the pool is empty, null is returned and no new event is built.
            if (!GetEventFromPool(out newEvent))
            {
                return null;
            }
            newEvent.InventoryOwner = inventoryOwner;
            newEvent.InventoryAttributes = inventoryAttributes;
            newEvent.NewActiveCap = newActiveCap;
            return newEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // All three values are reset before the base release, so a reused event starts without
            // the previous owner or capacity.
            InventoryOwner = default(Entity<Sim>);
            InventoryAttributes = default(InventoryCapacityAttributes);
            NewActiveCap = default(Real);
            base.OnEventReleased();
        }
    }
}
