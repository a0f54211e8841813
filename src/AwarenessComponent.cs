/*
 * Holds one entity's list of nearby entities, sized up front for 32 entries and emptied when the
 * pooled component is released. The avoidance processor reads, prunes and clears this list.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility;

namespace Carbon.Simulation
{
  public sealed class AwarenessComponent : PooledComponentBase<Sim, AwarenessComponent>
  {
    #region Constants
    private const int kMaxAwarenessMessages = 32;
    #endregion

    #region Fields
    /// <summary>
    /// The list object itself is kept for the component's life; only its contents change.
    /// </summary>
    public readonly Collection<Entity<Sim>> Awarenesses;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public AwarenessComponent()
    {
      Awarenesses = new Collection<Entity<Sim>>(kMaxAwarenessMessages);
    }
    #endregion

    #region PooledComponentBase
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnPoolObjectReleased()
    {
      Awarenesses.Clear();
    }
    #endregion
  }
}
