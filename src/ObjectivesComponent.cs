/*
 * A pooled component holding an entity's objectives in a dictionary keyed by objective string.
 * When it is released back to the pool, the dictionary is emptied so a reused component starts
 * with no objectives.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class ObjectivesComponent<TEntity> : PooledComponentBase< TEntity, ObjectivesComponent< TEntity >> where TEntity : EntityType
    {
        private const int kObjectiveEstimate = 10;

        /// <summary>
        /// Sized for ten objectives up front; it grows past that as needed.
        /// </summary>
        public readonly Dictionary< string, Objective > Objectives = new Dictionary<string, Objective>( kObjectiveEstimate );

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        protected override void OnPoolObjectReleased()
        {
            base.OnPoolObjectReleased();

            Objectives.Clear();
        }
    }
}
