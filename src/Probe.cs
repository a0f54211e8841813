/*
 * Finds, for one entity, what its current query matches: the entity itself if it matches, or else
 * that entity's commander. Each Find clears Results before filling them, so Results hold at most
 * one entity. A query must be set with Use first. PooledProbe wraps a probe in IDisposable, and
 * disposing it empties Results while keeping the query.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    using System.Collections.Generic;

    /// <summary>
    /// A probe finds the entities of its query that stand for an entity: the entity itself or
    /// its commander.
    /// </summary>
    public sealed class Probe
    {
        public readonly Collection<Entity<Sim>> Results = new Collection<Entity<Sim>>();

        private WorldQuery<Sim> mQuery;

        /// <summary>
        /// Get creates no probe; it wraps the one given.
        /// </summary>
        public static readonly ProbePool Pool = new ProbePool();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Probe Create()
        {
            return new Probe();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Probe Use(WorldQuery<Sim> query)
        {
            // Returns this probe so that Use can be chained with Find.
            mQuery = query;
            return this;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Find(Entity<Sim> entity)
        {
            Results.Clear();
            // A null query or an invalid entity leaves Results empty.
            if (mQuery == null || !entity.IsValid)
            {
                return;
            }
            // The commander is checked only when the entity itself does not match, so both are
            // never added.
            if (mQuery.Matches(entity))
            {
                Results.Add(entity);
                return;
            }
            Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity);
            if (mQuery.Matches(commander))
            {
                Results.Add(commander);
            }
        }

        public sealed class ProbePool
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public PooledProbe Get(Probe probe)
            {
                return new PooledProbe(probe);
            }
        }

        public readonly struct PooledProbe : System.IDisposable
        {
            public readonly Probe Object;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public PooledProbe(Probe probe)
            {
                Object = probe;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void Dispose()
            {
                // Only the results are cleared; the query stays set, so the probe can be used
                // again without calling Use.
                Object.Results.Clear();
            }
        }
    }
}
