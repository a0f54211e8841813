/*
 * Announces that a harvester's cargo type changed, pairing the harvester entity with its new
 * inventory attributes. The static constructor calls RegisterGlobalListening once, before the type
 * is first used. GetEvent builds an event from arguments, Clone builds another from this one's two
 * values, and OnEventReleased clears both.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class CargoTypeUpdatedEvent : ExternalEvent<CargoTypeUpdatedEvent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static CargoTypeUpdatedEvent()
        {
            RegisterGlobalListening();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CargoTypeUpdatedEvent Clone()
        {
            // The clone is a separate event object holding the same two values, and the attributes
            // object is shared by reference. Releasing the original clears only its own
            // properties.
            var evt = NewEvent();
            evt.Harvester = Harvester;
            evt.CargoType = CargoType;

            return evt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CargoTypeUpdatedEvent GetEvent(Entity<Sim> harvester, InventoryAttributes cargoType)
        {
            var evt = NewEvent();
            evt.Harvester = harvester;
            evt.CargoType = cargoType;

            return evt;
        }

        public Entity<Sim> Harvester { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public InventoryAttributes CargoType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Harvester = default(Entity<Sim>);
            CargoType = null;
        }
    }
}
