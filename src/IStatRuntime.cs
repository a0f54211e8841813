/*
 * A live stat: its data, its overall value, and its value for one player slot.
 */
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public interface IStatRuntime
    {
        StatAttributesBase Attributes { get; }
        Real GetValue();
        Real GetValueForPlayer(int playerSlotIndex);
    }
}
