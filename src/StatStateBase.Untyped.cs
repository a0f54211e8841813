/*
 * Untyped stat state contract in which the per-player value falls back to the overall value and
 * sample consumption does nothing unless overridden.
 */
namespace Carbon.Simulation
{
  public abstract class StatStateBase : IStatRuntime
  {
    #region Properties

    public abstract StatAttributesBase Attributes { get; }

    #endregion

    #region Methods

    public abstract Core.Numerics.Q64.Real GetValue();
    public virtual Core.Numerics.Q64.Real GetValueForPlayer(int playerSlotIndex) => GetValue();
    public virtual void ConsumeSamples() { }

    #endregion
  }
}
