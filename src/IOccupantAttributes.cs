/*
 * Data of an occupant: how much room it takes and its identity.
 */
using Carbon.Attributes;

namespace Carbon.Simulation
{
    public interface IOccupantAttributes
    {
        int Size { get; }
        Suid OccupantSuid { get; }
    }
}
