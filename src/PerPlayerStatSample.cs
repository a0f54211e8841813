/*
 * Immutable pair of a player slot index and the Q64 value recorded for that slot.
 */
using Carbon;

namespace Carbon.Simulation
{
  public struct PerPlayerStatSample
  {
    #region Fields

    public readonly int PlayerSlotIndex;
    public readonly Core.Numerics.Q64.Real Value;

    #endregion

    #region Constructors

    public PerPlayerStatSample(
      int playerSlotIndex,
      Core.Numerics.Q64.Real value)
    {
      PlayerSlotIndex = playerSlotIndex;
      Value = value;
    }

    #endregion
  }
}
