/*
 * Pooled component pairing an AI entity's behaviour tree with the context it ticks with; both are
 * cleared when the pool takes the component back.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Simulation.BehaviourTree;

namespace Carbon.Simulation
{
  public sealed class BehaviourTreeComponent<TContext> : PooledComponentBase<Sim, BehaviourTreeComponent<TContext>>
    where TContext : ContextBase
  {
    public IBehaviourTree<TContext> BehaviourTree;
    public TContext Context;
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnPoolObjectReleased()
    {
      this.BehaviourTree = default;
      this.Context = null;
    }
  }
}
