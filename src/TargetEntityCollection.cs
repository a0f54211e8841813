/*
 * Holds one owner's targetable entities for every attack target priority: each priority gets a
 * spatial partition over the given area and a list of its entities. Reserve builds both from the
 * same priority set and sorts the partitions by descending priority, which the search methods rely
 * on when they scan the partitions in order. The searches read only the partitions, while
 * GetChecksum covers partitions and lists together.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Algorithms;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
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

            // Integer division drops any remainder: if kTargetPartitionLeafMax were 8, each leaf
            // would get 300 / 8 = 37 extra slots.
            int extraCapacityPerLeaf = kExpectedTargetablesPerOwner / TargetPartitioning.kTargetPartitionLeafMax;
            // The partition collection and the map are both sized to the priority count, since
            // each priority gets one partition and one list.
            Collection<PrioritizedTargetPartition> partitions = ret.TargetPartitions = Collection<PrioritizedTargetPartition>.Reserve(targetPriorities.Count);
            Dictionary<byte, Collection<Entity<Sim>>> prioritiesToEntities = ret.TargetsByPriority = new Dictionary<byte, Collection<Entity<Sim>>>(targetPriorities.Count);

            foreach (byte priority in targetPriorities)
            {
                partitions.AddLast(TargetPartitioning.CreateTargetPartitioningRoot(area, priority, extraCapacityPerLeaf));
                prioritiesToEntities.Add(priority, Collection<Entity<Sim>>.Reserve(kExpectedTargetablesPerOwner));
            }

            // Sorting happens after all partitions are built, so index 0 holds the highest
            // priority and a scan runs from high to low.
            partitions.Sort(sByDescendingPriorityComparer);

            return ret;
        }

        protected override void OnPoolObjectReleased()
        {
            // Each partition is released before the collection that held them.
            for (int i = 0, iMax = TargetPartitions.Count; i < iMax; i++)
            {
                TargetPartitions[i].Release();
            }

            TargetPartitions.Release();
            // The map is only cleared, and Reserve makes a new one on the next use.
            TargetsByPriority.Clear();
        }

        public int GetChecksum()
        {
            // The checksum takes the partition count, each partition's checksum, the map size, and
            // then for each priority its key, list length and entity IDs, in that order.
            ChecksumBuilder ret = ChecksumBuilder.Create();
            ret.Add(TargetPartitions.Count);

            for (int i = 0, iMax = TargetPartitions.Count; i < iMax; i++)
            {
                ret.Add(TargetPartitions[i].GetChecksum());
            }

            ret.Add(TargetsByPriority.Count);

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

        /// <summary>
        /// Adds the entities of every partition that the query's shape overlaps.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FindWithinQuery<TQuery>(TQuery query, Collection<Entity<Sim>> foundCollection)
            where TQuery : IShapeQuery
        {
            // Every partition is searched, and all hits are appended to the caller's collection,
            // which is not cleared here.
            for (int i = 0, iMax = TargetPartitions.Count; i < iMax; i++)
            {
                TargetPartitions[i].Partition.FindInShape(query, foundCollection, TargetPartitioning.Profiler);
            }
        }

        /// <summary>
        /// The closest entity of any priority in the ring that the predicate accepts; the distance
        /// is squared, and the maximum value when none is found.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryFindClosestEntity<TPredicate>(Circle source, Real minDistance, Real maxDistance, TPredicate predicate,
                                                     out Entity<Sim> closestEntity, out Real closestDistance)
            where TPredicate : IPredicate<Entity<Sim>>
        {
            closestEntity = Entity<Sim>.Null;
            closestDistance = Real.MaxValue;

            for (int i = 0, iMax = TargetPartitions.Count; i < iMax; i++)
            {
                // The strict comparison keeps the earlier partition's entity when distances are
                // equal. Partitions run from the highest priority down, so ties go to the higher
                // priority.
                if (TargetPartitions[i].Partition.TryFindClosestTarget(source, minDistance, maxDistance, predicate, TargetPartitioning.Profiler,
                                                                       out Entity<Sim> closest, out Real distance) &&
                    distance < closestDistance)
                {
                    closestEntity = closest;
                    closestDistance = distance;
                }
            }

            // closestEntity stays Null when no partition found one, and that gives false.
            return closestEntity.IsValid;
        }

        /// <summary>
        /// The entity of the highest priority (at least the minimum) in the ring that the
        /// predicate accepts, the closest among those of that priority; it must beat the best
        /// priority and distance found so far, which it then becomes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryFindBestEntity<TPredicate>(Circle source, Real minDistance, Real maxDistance, byte minTargetPriority, TPredicate predicate,
                                                  ref byte bestTargetPriority, ref Real bestTargetDistance, out Entity<Sim> bestEntity)
            where TPredicate : IPredicate<Entity<Sim>>
        {
            // bestEntity stays Null unless this call beats the caller's best. False can therefore
            // also mean that the best so far was not beaten, in which case the ref values keep
            // their old contents.
            bestEntity = Entity<Sim>.Null;

            // The partitions stand by descending priority, so the first one with a candidate
            // gives the best priority of this collection.
            for (int i = 0, iMax = TargetPartitions.Count; i < iMax; i++)
            {
                PrioritizedTargetPartition partition = TargetPartitions[i];
                // A partition below the minimum or below the best priority so far ends the scan,
                // because every later partition is lower still.
                if (partition.AttackTargetPriority < minTargetPriority || partition.AttackTargetPriority < bestTargetPriority)
                {
                    break;
                }

                if (!partition.Partition.TryFindClosestTarget(source, minDistance, maxDistance, predicate, TargetPartitioning.Profiler,
                                                              out Entity<Sim> closest, out Real distance))
                {
                    continue;
                }

                // The priority here is at least the best so far, so a higher priority wins
                // outright and an equal one must be closer. Example: with best priority 3 at
                // squared distance 10, a priority-3 hit at 4 replaces it, one at 12 does not, and
                // a priority-5 hit at 40 replaces it.
                if (partition.AttackTargetPriority > bestTargetPriority || distance < bestTargetDistance)
                {
                    bestEntity = closest;
                    bestTargetPriority = partition.AttackTargetPriority;
                    bestTargetDistance = distance;
                }

                // Only the first partition that yields a hit is used, whether or not it beat the
                // best.
                break;
            }

            return bestEntity.IsValid;
        }

        /// <summary>
        /// Orders higher priorities first: comparing 7 with 2 gives -1, so 7 sorts ahead.
        /// </summary>
        private static int CompareByDescendingPriority(PrioritizedTargetPartition a, PrioritizedTargetPartition b)
        {
            if (a.AttackTargetPriority > b.AttackTargetPriority)
            {
                return -1;
            }

            if (a.AttackTargetPriority < b.AttackTargetPriority)
            {
                return 1;
            }

            return 0;
        }
    }
}
