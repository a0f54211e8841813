/*
 * A pooled per-entity Stacks counter; returning it to the pool resets the count to zero.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public class ImmobileComponent : PooledComponentBase<Sim, ImmobileComponent>
    {
        public int Stacks = 0;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            this.Stacks = 0;
        }
    }
}
