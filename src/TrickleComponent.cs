/*
 * A pooled component holding the TrickleState objects that TrickleProcessor creates for an entity,
 * one per trickle entry.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    public sealed class TrickleComponent
        : PooledComponentBase<Sim, TrickleComponent>
    {
        private const int kInitialSize = 3;

        /// <summary>
        /// Represents all of the trickle states belonging to this trickle component.
        /// </summary>
        public readonly Collection<TrickleState> TrickleStates;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TrickleComponent()
        {
            TrickleStates = new Collection<TrickleState>(kInitialSize);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Only empties the list; TrickleProcessor hands the states back to its pool when the
            // entity reaches the Shutdown stage.
            TrickleStates.Clear();
        }
    }
}
