/*
 * A pooled component holding a direction vector, reset on release and folded into a checksum.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
  /// <summary> A component to track movement state for goals. </summary>
  public sealed class MoveDirection : PooledComponentBase<Sim, MoveDirection>
  {
    public Vector3 DirectionVector3;

    /// <summary>
    /// The XZ part of the vector, leaving out Y.
    /// </summary>
    public Vector2 DirectionVector2 { [MethodImpl(MethodImplOptions.NoInlining)] get { return DirectionVector3.XZ; } }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnPoolObjectReleased()
    {
      // Zeroed so a reused instance starts with no direction.
      DirectionVector3 = default;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetChecksum()
    {
      return DirectionVector3.GetChecksum();
    }
  }
}
