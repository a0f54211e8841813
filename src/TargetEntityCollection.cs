using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using System.Collections.Generic;

namespace Carbon.Simulation
{
    /// <summary>
    /// Holds one owner's targetable entities: one partition per target priority, kept in descending
    /// priority order, plus a flat list for each priority.
    /// </summary>
    public sealed class TargetEntityCollection : PooledComponentBase<Sim, TargetEntityCollection>
    {
        public const int kExpectedTargetablesPerOwner = 300;

        private static readonly Collection<PrioritizedTargetPartition>.ComparisonComparer sByDescendingPriorityComparer =
            CompareByDescendingPriority;

        public Collection<PrioritizedTargetPartition> TargetPartitions;
        public Dictionary<byte, Collection<Entity<Sim>>> TargetsByPriority;

        public static TargetEntityCollection Reserve(Rect area, BBIHashSet<byte> targetPriorities)
        {
            TargetEntityCollection ret = Reserve();

            // Example: 300 divided by kTargetPartitionLeafMax is integer division, so any
            // remainder is dropped from the per-leaf capacity.
            int extraCapacityPerLeaf = kExpectedTargetablesPerOwner / TargetPartitioning.kTargetPartitionLeafMax;
            Collection<PrioritizedTargetPartition> partitions = ret.TargetPartitions = Collection<PrioritizedTargetPartition>.Reserve(targetPriorities.Count);
            Dictionary<byte, Collection<Entity<Sim>>> prioritiesToEntities = ret.TargetsByPriority = new Dictionary<byte, Collection<Entity<Sim>>>(targetPriorities.Count);

            foreach (byte priority in targetPriorities)
            {
                partitions.AddLast(TargetPartitioning.CreateTargetPartitioningRoot(area, priority, extraCapacityPerLeaf));
                prioritiesToEntities.Add(priority, Collection<Entity<Sim>>.Reserve(kExpectedTargetablesPerOwner));
            }

            // Partitions are inserted in set order, so this sort is what puts the highest priority
            // first; search order depends on it.
            partitions.Sort(sByDescendingPriorityComparer);

            return ret;
        }

        /// <summary>
        /// Partitions are released one by one before the collection that holds them, so none of
        /// them is left unreleased.
        /// </summary>
        protected override void OnPoolObjectReleased()
        {
            for (int i = 0, iMax = TargetPartitions.Count; i < iMax; i++)
            {
                TargetPartitions[i].Release();
            }

            TargetPartitions.Release();
            TargetsByPriority.Release();
        }

        public int GetChecksum()
        {
            ChecksumBuilder ret = ChecksumBuilder.Create();
            ret.Add(TargetPartitions.Count);

            for (int i = 0, iMax = TargetPartitions.Count; i < iMax; i++)
            {
                ret.Add(TargetPartitions[i].GetChecksum());
            }

            ret.Add(TargetsByPriority.Count);

            // Dictionary enumeration order decides the checksum, so the checksum only matches
            // where entries were added in the same order.
            foreach (var targetsByPriority in TargetsByPriority)
            {
                ret.Add(targetsByPriority.Key);
                ret.Add(targetsByPriority.Value.Count);

                foreach (Entity<Sim> entity in targetsByPriority.Value)
                {
                    ret.Add(entity.ID);
                }
            }

            return ret.ToChecksum();
        }

        private static int CompareByDescendingPriority(PrioritizedTargetPartition a, PrioritizedTargetPartition b)
        {
            if (a.Priority > b.Priority)
            {
                return -1;
            }

            if (a.Priority < b.Priority)
            {
                return 1;
            }

            return 0;
        }
    }
}
