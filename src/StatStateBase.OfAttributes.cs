/*
 * Typed stat state base that keeps its attributes as TStatAttributes and reports DefaultValue,
 * which is zero, from GetValue unless a subclass overrides either member.
 */
using System;

namespace Carbon.Simulation
{
  public abstract class StatStateBase<TStatAttributes> : StatStateBase
    where TStatAttributes : StatAttributesBase
  {
    #region Fields

    protected readonly TStatAttributes mAttributes;

    #endregion

    #region Constructors

    protected StatStateBase(TStatAttributes attributes)
    {
      // Null throws at construction, so mAttributes is never null.
      mAttributes = attributes ?? throw new ArgumentNullException(nameof(attributes));
    }

    #endregion

    #region Properties

    public sealed override StatAttributesBase Attributes => mAttributes;
    public virtual Core.Numerics.Q64.Real DefaultValue => Core.Numerics.Q64.Real.Zero;

    #endregion

    #region Methods

    public override Core.Numerics.Q64.Real GetValue()
    {
      return DefaultValue;
    }

    #endregion
  }
}
