/*
 * Base for per-player stat attributes that seals buffer and state creation to their per-player
 * types.
 */
using Carbon.Audio;

namespace Carbon.Simulation
{
  public abstract class PerPlayerStatAttributesBase : StatAttributesBase
  {
    #region Constructors

    protected PerPlayerStatAttributesBase()
    {
    }

    #endregion

    #region Overrides

    public sealed override IStatBuffer CreateStatBuffer()
    {
      return new PerPlayerStatBuffer();
    }

    public sealed override StatStateBase CreateStatState(IStatBuffer buffer)
    {
      // The buffer must come from CreateStatBuffer, because any other type fails the cast with
      // InvalidCastException.
      return new PerPlayerStatState<PerPlayerStatAttributesBase>(this, (PerPlayerStatBuffer)buffer);
    }

    #endregion
  }
}
