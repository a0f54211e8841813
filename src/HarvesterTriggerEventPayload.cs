using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A harvester event as the harvest processor hands it to the harvester's current state: which
    /// event, for which inventory, and the tick's time.
    /// </summary>
    public readonly struct HarvesterTriggerEventPayload
    {
        public readonly HarvesterTriggerEventID EventID;
        public readonly InventoryAttributes Inventory;
        public readonly Entity<Sim> Harvester;
        public readonly Real DeltaTime;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HarvesterTriggerEventPayload(HarvesterTriggerEventID eventID, InventoryAttributes inventory, Entity<Sim> harvester, Real deltaTime)
        {
            EventID = eventID;
            Inventory = inventory;
            Harvester = harvester;
            DeltaTime = deltaTime;
        }
    }
}
