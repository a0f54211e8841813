/*
 * Pooled per-entity record of the neighbours an adjacency rule currently accepts.
 * Reserve(attributes) takes an instance from the pool and binds the rule's attributes.
 * AdjacencyProcessor then clears and refills the neighbour set on every tick, and trims it when a
 * neighbour is removed. Releasing the instance to the pool empties both collections and drops the
 * attributes, so a reused instance starts blank.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Tracks what <see cref="Entity{TEntity}"/> are adjacent
    /// </summary>
    public sealed class AdjacencyComponent : PooledComponentBase<Sim, AdjacencyComponent>
    {
        #region public const
        /// <summary>
        /// Starting capacity for both neighbour collections; they grow past it when needed.
        /// </summary>
        private const int kInitialSize = 4;

        #endregion
        #region private members
        /// <summary>
        /// Backing field for Attributes; it is null while the instance sits in the pool.
        /// </summary>
        private AdjacencyAttributes acf;
        #endregion
        #region public members
        /// <summary>
        /// Adjacent grid entities, ignore suspended
        /// </summary>
        public readonly SELRENEXHashSet<Entity<Sim>> AdjacencyEntityHashSet = new SELRENEXHashSet<Entity<Sim>>(kInitialSize);

        /// <summary>
        /// Adjacent grid entities and their action states, ignore suspended
        /// </summary>
        public readonly Dictionary<Entity<Sim>, ActionStateContainer> AdjacencyActionStates = new Dictionary<Entity<Sim>, ActionStateContainer>(kInitialSize);

        #endregion
        #region public properties
        public AdjacencyAttributes Attributes { [MethodImpl(MethodImplOptions.NoInlining)] get => acf; [MethodImpl(MethodImplOptions.NoInlining)] private set => acf = value; }
        #endregion
        /// <summary>
        /// Attributes must be set before the first update, because UpdateAdjacency reads them
        /// without a null check.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AdjacencyComponent Reserve(AdjacencyAttributes attributes)
        {
            AdjacencyComponent requirementComponent = Reserve();
            requirementComponent.Attributes = attributes;
            return requirementComponent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            AdjacencyEntityHashSet.Clear();
            AdjacencyActionStates.Clear();

            Attributes = null;
        }
    }
}
