/*
 * Holds one mover's avoidance state: the steering direction, the side it passes its obstacle on, a
 * minimum time to keep avoiding, and whether it is actively avoiding, with a timer since that flag
 * last changed. SetData loads a computed Data result in one call. It first switches the side if
 * asked, then stores the new side, and it always clears the flag and the timer. The release hook
 * puts every field back to zero or None.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility;

namespace Carbon.Simulation
{
  public sealed class AvoidanceComponent : PooledComponentBase<Sim, AvoidanceComponent>
  {
    #region Types
    /// <summary>
    /// None means no side has been chosen yet; SwitchSide leaves None as it is, because there is
    /// nothing to flip.
    /// </summary>
    public enum Side
    {
      None,
      Left,
      Right
    }

    /// <summary>
    /// A computed avoidance result handed to SetData. A Side of None keeps the stored side, and
    /// SwitchSide asks for the stored side to be flipped first.
    /// </summary>
    public struct Data
    {
      public Vector2 Direction;
      public Real MinTimeAvoiding;
      public Side Side;
      public bool SwitchSide;
    }
    #endregion

    #region Fields
    public static readonly Real sMaxTimePostAvoiding;
    public static readonly Real sMaxTimeToCollision;

    /// <summary>
    /// A unit keeps to its avoidance for at most a second after the last change, and an obstacle
    /// less than a second away is a collision to avoid.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static AvoidanceComponent()
    {
      sMaxTimePostAvoiding = Real.One;
      sMaxTimeToCollision = Real.One;
    }
    #endregion

    #region Fields
    /// <summary>
    /// DetectAvoidance reads this flag to choose between re-checking an ongoing avoidance and
    /// computing a new one. SetData and release both clear it.
    /// </summary>
    public bool Avoiding;
    public Real TimeSinceAvoidanceStateChanged;

    private Vector2 mDirection;
    private Side mCurrentSide;
    private Real mMinTimeAvoiding;
    #endregion

    #region Properties
    public Vector2 Direction
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mDirection; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set { mDirection = value; }
    }

    public Side CurrentSide
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mCurrentSide; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set { mCurrentSide = value; }
    }

    public Real MinTimeAvoiding
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mMinTimeAvoiding; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set { mMinTimeAvoiding = value; }
    }
    #endregion

    #region PooledComponentBase
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnPoolObjectReleased()
    {
      // Resets each field in the release hook, so no direction, side or timer from an earlier use
      // carries over.
      mDirection = Vector2.Zero;
      mCurrentSide = Side.None;
      Avoiding = false;
      TimeSinceAvoidanceStateChanged = Q64Math.Zero;
      mMinTimeAvoiding = Q64Math.Zero;
    }
    #endregion

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetData(Data data)
    {
      if (data.SwitchSide)
      {
        SwitchSide();
      }

      // Stores the unit length of a copy of the direction, so callers may pass a vector of any
      // magnitude.
      Direction = new Vector2(data.Direction.x, data.Direction.y).Unorm;

      // The flip has already run, so when both are set the given Side wins. For example, stored
      // Left with SwitchSide becomes Right, and then a given Side of Right leaves it at Right.
      if (data.Side != Side.None)
      {
        CurrentSide = data.Side;
      }

      MinTimeAvoiding = data.MinTimeAvoiding;
      Avoiding = false;
      // Every new avoidance result restarts the timer that the processor compares against
      // sMaxTimePostAvoiding.
      TimeSinceAvoidanceStateChanged = Q64Math.Zero;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SwitchSide()
    {
      // Only Left and Right swap; None falls through unchanged.
      switch (CurrentSide)
      {
        case Side.Left:
          {
            CurrentSide = Side.Right;
            break;
          }
        case Side.Right:
          {
            CurrentSide = Side.Left;
            break;
          }
      }
    }
  }
}
