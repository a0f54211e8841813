/*
 * A pooled component that marks an entity as a power grid provider and carries the attributes from
 * its blueprint, whose Radius the power processor reads. Reserve takes an instance from the pool
 * and sets the attributes; release nulls them so a reused instance starts without any.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class PowerGridProviderComponent : PooledComponentBase<Sim, PowerGridProviderComponent>
    {
        public PowerGridProviderAttributes Attributes;

        public int Radius
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PowerGridProviderComponent Reserve(PowerGridProviderAttributes attributes)
        {
            var result = PooledComponentBase<Sim, PowerGridProviderComponent>.Reserve();
            result.Attributes = attributes;
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // A null here makes the power update ignore the entity.
            Attributes = null;
        }
    }
}
