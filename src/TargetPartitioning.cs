using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility.Profiler;

namespace Carbon.Simulation
{
    /// <summary>
    /// Makes the partitions of a target entity collection, walks them in search order and moves
    /// entities between them.
    /// </summary>
    public static class TargetPartitioning
    {
        /// <summary>
        /// The entities a leaf of a partition is expected to hold before it splits.
        /// </summary>
        public const int kTargetPartitionLeafMax = 16;

        /// <summary>
        /// The searches over a collection's partitions are timed under this profiler.
        /// </summary>
        public static readonly ScopeBasedProfiler<SimProfilerCategory> Profiler = new ScopeBasedProfiler<SimProfilerCategory>();

        /// <summary>
        /// An empty partition of the priority over the area.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PrioritizedTargetPartition CreateTargetPartitioningRoot(Rect area, byte priority, int extraCapacityPerLeaf)
        {
            return new PrioritizedTargetPartition(priority, new TargetPartition(area, kTargetPartitionLeafMax + extraCapacityPerLeaf));
        }

        /// <summary>
        /// The partition searched after the one of the priority: the next lower priority of the
        /// collection, or null after the lowest.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PrioritizedTargetPartition GetTargetPartitionToSearch(in TargetEntityCollection collection, byte priority)
        {
            Collection<PrioritizedTargetPartition> partitions = collection.TargetPartitions;
            for (int i = 0, iMax = partitions.Count; i < iMax; i++)
            {
                if (partitions[i].AttackTargetPriority < priority)
                {
                    return partitions[i];
                }
            }

            return null;
        }

        /// <summary>
        /// The partition of the collection that holds the entity: the one of its priority.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PrioritizedTargetPartition FindPartitionFor(this Collection<PrioritizedTargetPartition> partitions,
                                                                  Entity<Sim> entity,
                                                                  EntityProximityService.ProximityResult proximityResult)
        {
            byte priority = entity.GetComponent<TargetableComponent>().Priority;
            return partitions.Find(partition => partition.AttackTargetPriority == priority);
        }

        /// <summary>
        /// Takes the entity out of its partition and places it where it stands now in the partition
        /// of the collection it moves to, which lists it among its targets of that priority.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MoveEntity(Entity<Sim> entity,
                                      PrioritizedTargetPartition fromPartition,
                                      TargetEntityCollection toCollection,
                                      PrioritizedTargetPartition toPartition)
        {
            fromPartition.Partition.Remove(entity);

            if (toPartition == null || !entity.IsValid)
            {
                return;
            }

            Collection<Entity<Sim>> targets = toCollection.TargetsByPriority[toPartition.AttackTargetPriority];
            if (!targets.Contains(entity))
            {
                targets.Add(entity);
            }

            toPartition.Partition.Insert(entity);
        }
    }
}
