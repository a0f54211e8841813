/*
 * Pairs an occupant with its attributes while it waits to load. Slot counting adds each pending
 * request's attribute Size to the host's taken slots.
 */
using Carbon.Core.Entities;

using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public struct LoadRequest
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LoadRequest(Entity<Sim> occupant, IOccupantAttributes occupantAttributes)
        {
            Occupant = occupant;
            OccupantAttributes = occupantAttributes;
        }

        public readonly Entity<Sim> Occupant;
        public readonly IOccupantAttributes OccupantAttributes;
    }
}
