/*
 * Records entities paired with an attributes snapshot in two parallel collections, and Add keeps
 * them in step, so index i in one list matches index i in the other.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The entities whose attributes of a kind changed, each with the attributes as they stood.
    /// </summary>
    public sealed class DidChangeAttributesCollection<TAttributes>
    {
        private readonly Collection<Entity<Sim>> mEntities = new Collection<Entity<Sim>>();
        private readonly Collection<TAttributes> mSnapshots = new Collection<TAttributes>();

        /// <summary>
        /// The count is taken from the entity list. It equals the snapshot count because Add is the
        /// only writer to either list.
        /// </summary>
        public int NumAttributes => mEntities.Count;

        public Entity<Sim> EntityAt(int index) => mEntities[index];

        public TAttributes SnapshotAt(int index) => mSnapshots[index];

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(Entity<Sim> entity, TAttributes snapshot)
        {
            // Both adds happen together. Adding to only one list would misalign EntityAt and
            // SnapshotAt for every later index.
            mEntities.Add(entity);
            mSnapshots.Add(snapshot);
        }
    }
}
