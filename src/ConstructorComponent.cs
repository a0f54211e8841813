/*
 * Pooled per-entity state for a constructor: the site being built now, a queue of later sites, and
 * a map from each queued site's GlobalId to that site. ConstructionGoal reads this state and
 * promotes from the queue, and the pool reset returns everything to empty for reuse.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Core.Pooling;
using Carbon.Core.Profiling;
using Carbon.Simulation.Data;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public class ConstructorComponent : PooledComponentBase<Sim, ConstructorComponent>
    {
        private const int kExpectedQueuedConstructions = 5;

        public Entity<Sim> CurrentEntityToConstruct;
        public readonly Collection<Entity<Sim>> EntityToConstructQueue;
        /// <summary>
        /// Keyed by GlobalId; an entry must be removed together with its queue item, as
        /// ConstructionGoal.AssertStartConstruction does.
        /// </summary>
        public readonly Dictionary<uint, Entity<Sim>> ConstructionIDToQueuedEntity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ConstructorComponent()
        {
            EntityToConstructQueue = new Collection<Entity<Sim>>(kExpectedQueuedConstructions);
            ConstructionIDToQueuedEntity = new Dictionary<uint, Entity<Sim>>(kExpectedQueuedConstructions);
        }

        public ConstructorAttributes Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ConstructorComponent Reserve(ConstructorAttributes attributes)
        {
            ConstructorComponent component = Reserve();
            component.Attributes = attributes;

            return component;
        }

        /// <summary>
        /// Attributes is not reset here; Reserve(attributes) overwrites it on the next use.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            using (Profiler.Marker("ConstructionComponentOnPoolObjectReleased"))
            {
                CurrentEntityToConstruct = null;
                EntityToConstructQueue.Clear();
                EntityToConstructQueue.Trim();
                ConstructionIDToQueuedEntity.Clear();
            }
        }

        /// <summary>
        /// XORs the current target's GlobalId with the two counts. Id 7, queue 2 and map 2 give 7 ^
        /// 2 ^ 2 = 7; no target contributes 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            using (Profiler.Marker("ConstructorGetChecksum"))
            {
                int checksum = 0;

                checksum ^= CurrentEntityToConstruct != null ? (int)CurrentEntityToConstruct.GlobalId : 0;
                checksum ^= EntityToConstructQueue.Count;
                checksum ^= ConstructionIDToQueuedEntity.Count;

                return checksum;
            }
        }
    }
}
