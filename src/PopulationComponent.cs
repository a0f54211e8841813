/*
 * A pooled component holding an entity's population attributes, which are set when it is reserved
 * and cleared when it goes back to the pool.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class PopulationComponent : PooledComponentBase<Sim, PopulationComponent>
    {
        #region Fields

        public PopulationAttributes Attributes;

        #endregion Fields

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PopulationComponent Reserve(PopulationAttributes attributes)
        {
            PopulationComponent component = PooledComponentBase<Sim, PopulationComponent>.Reserve();

            component.Attributes = attributes;

            return component;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Cleared so that a component reused from the pool never carries the previous entity's
            // attributes.
            this.Attributes = default;
        }

        #endregion
    }
}
