/*
 * Keeps targetable entities in a quad tree keyed by ground position, plus a dictionary holding
 * each inserted entity's footprint circle. Every query first collects the tree's rectangle
 * candidates into a shared static scratchpad, then tests each candidate's stored circle exactly.
 * For this to work, the tree and the dictionary must hold the same entities, which is why Insert,
 * Remove and Clear update both. Because the scratchpad is static and cleared at the start of every
 * query, queries on any partitions must not run at the same time.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Algorithms;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Geometry;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Implementation of a quad-tree for storing entities that can participate
    /// in targeting. Because this type is intended for targeting, entities that
    /// are considered non-targetable will not be inserted.
    /// </summary>
    public sealed partial class TargetPartition
    {
        /// <summary>
        /// Static, so one list serves every partition; each query clears it before filling it.
        /// </summary>
        private static readonly Collection<Entity<Sim>> sTargetableScratchpad = new Collection<Entity<Sim>>(64);

        private readonly QuadTree<Entity<Sim>> mPartition;
        /// <summary>
        /// Stores the circle for each entity in the tree. Queries index it directly, so a tree
        /// entry with no circle here would throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<Entity<Sim>, Circle> mInsertedEntityCircles;

        /// <summary>
        /// An empty partition over the area, sized for the expected number of entities.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TargetPartition(Rect area, int expectedCount)
        {
            mPartition = new QuadTree<Entity<Sim>>();
            // expectedCount only presizes the dictionary.
            mInsertedEntityCircles = new Dictionary<Entity<Sim>, Circle>(expectedCount);
        }

        /// <summary>
        /// A living entity that stands in its priority list (so is targetable) and has a position.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsEligibleForInsertion(Entity<Sim> item)
        {
            // Entities whose TargetableComponent reports no priority are never inserted, so no
            // query returns them.
            return item.IsValid &&
                   item.TryGetComponent(out TargetableComponent targetable) && targetable.PriorityExists.Value &&
                   item.HasComponent<PositionComponent>();
        }

        /// <summary>
        /// Inserts an item at a given position instead of its own.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Insert(Entity<Sim> item, Vector2 position)
        {
            bool result = false;

            // Short-circuiting means the tree is tried only for eligible items and the circle is
            // recorded only when the tree accepts the item, keeping the two stores in step. The
            // assignment inside the condition makes the tree's answer the return value.
            if (IsEligibleForInsertion(item) && (result = mPartition.Insert(item, position)))
            {
                // The given position is both the tree key and the circle centre, while the radius
                // still comes from the entity itself.
                mInsertedEntityCircles.Add(item, Circle.From(position, MoverHelper.GetRadius(item)));
            }
            return result;
        }

        /// <summary>
        /// Whether the item stands in the partition.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Contains(Entity<Sim> item)
        {
            return mInsertedEntityCircles.ContainsKey(item);
        }

        /// <summary>
        /// Empties the entities found in the partition without altering
        /// the spatial bounds.
        /// </summary>
        [Image]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            mPartition.Clear();
            mInsertedEntityCircles.Clear();
        }

        /// <summary>
        /// Inserts an item into the partition container.
        /// </summary>
        [Image]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Insert(Entity<Sim> item)
        {
            bool result = false;

            if (IsEligibleForInsertion(item))
            {
                PositionComponent positionComponent = item.GetComponent<PositionComponent>();
                Debug.Assert(positionComponent != null,
                    $"{nameof(TargetableComponent)} requires {nameof(PositionComponent)} for targetable behavior.");

                // The position on the ground is the tree key and circle centre.
                Vector2 position = positionComponent.Position2;
                // The stored radius is the entity's shape radius, so the circle is the
                // entity's effective footprint for queries.
                Real radius = MoverHelper.GetRadius(item);

                if (result = mPartition.Insert(item, position))
                {
                    Circle circle = Circle.From(position, radius);
                    mInsertedEntityCircles.Add(item, circle);
                }
            }
            return result;
        }

        /// <summary>
        /// Removes an item from the partition container.
        /// </summary>
        [Image]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Remove(Entity<Sim> item)
        {
            // The dictionary entry is dropped first, even when the tree does not hold the item;
            // the return value is the tree's result.
            mInsertedEntityCircles.Remove(item);

            return mPartition.Remove(item);
        }

        /// <summary>
        /// Finds all items within a given range.
        /// </summary>
        [Image]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FindWithinRange(Circle                        source,
                                    Real                          searchRange,
                                    Collection<Entity<Sim>>       foundCollection,
                                    ScopeBasedProfiler<SimProfilerCategory> profiler)
        {
            using (profiler.CookedCPUScope(SimProfilerCategory.Simulation, SimProfilerStage.TargetPartition_FindWithinRange))
            {
                sTargetableScratchpad.Clear();
                // The rectangle built from the source centre and searchRange gives the coarse
                // candidates; the exact test below uses the source circle rather than searchRange.
                mPartition.FindInRectangle(BoundingRectangle.From(source.Position, searchRange), sTargetableScratchpad);

                int boundingCount = sTargetableScratchpad.Count;

                for (int i = 0; i < boundingCount; ++i)
                {
                    Circle circle = mInsertedEntityCircles[sTargetableScratchpad[i]];

                    // Only entities whose stored circle overlaps the source circle are added.
                    // foundCollection is not cleared, so results are appended to whatever it
                    // already holds.
                    if (source.IsOverlappedBy(circle))
                    {
                        foundCollection.Add(sTargetableScratchpad[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Finds all entities within a query shape.
        /// </summary>
        [Image]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FindInShape<TShapeQuery>(TShapeQuery                     shape,
                                             Collection<Entity<Sim>>         foundCollection,
                                             ScopeBasedProfiler<SimProfilerCategory> profiler)
            where TShapeQuery : IShapeQuery
        {
            using (profiler.CookedCPUScope(SimProfilerCategory.Simulation, SimProfilerStage.TargetPartition_FindForLine))
            {
                sTargetableScratchpad.Clear();
                // Uses the same two-step search as FindWithinRange, but with the shape's own
                // bounding rectangle and its own overlap test.
                mPartition.FindInRectangle(shape.BoundingRectangle, sTargetableScratchpad);

                int boundingCount = sTargetableScratchpad.Count;

                for (int i = 0; i < boundingCount; ++i)
                {
                    Circle circle = mInsertedEntityCircles[sTargetableScratchpad[i]];

                    if (shape.Overlaps(circle))
                    {
                        foundCollection.Add(sTargetableScratchpad[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the predicate-approved entity with the smallest intersection metric against the
        /// source circle, within the range (minDistance², maxDistance²]. It returns false, with a
        /// null entity and the squared maximum as the distance, when none qualifies.
        /// </summary>
        [Image]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryFindClosestTarget<TPredicate>(Circle                          source,
                                                     Real                            minDistance,
                                                     Real                            maxDistance,
                                                     TPredicate                      predicate,
                                                     ScopeBasedProfiler<SimProfilerCategory> profiler,
                                                     out Entity<Sim>                 closest,
                                                     out Real                        closestDistance)
            where TPredicate : IPredicate<Entity<Sim>>
        {
            using (profiler.CookedCPUScope(SimProfilerCategory.Simulation, SimProfilerStage.TargetPartition_FindClosest))
            {
                bool found = false;
                // Both bounds are squared and compared directly with the intersection metric. For
                // example, minDistance 2 and maxDistance 10 accept metrics above 4 and up to 100.
                Real minDistanceSquared = minDistance * minDistance;
                Real maxDistanceSquared = maxDistance * maxDistance;
                // Seeding the best value with the upper bound lets the first in-range candidate
                // win, and makes that bound the reported distance when nothing is found.
                closestDistance = maxDistanceSquared;
                closest = null;

                sTargetableScratchpad.Clear();
                mPartition.FindInRectangle(BoundingRectangle.From(source.Position, maxDistance), sTargetableScratchpad);

                int boundingCount = sTargetableScratchpad.Count;
                for (int i = 0; i < boundingCount; ++i)
                {
                    // Check predicate.
                    Entity<Sim> potential = sTargetableScratchpad[i];

                    // The predicate runs before the circle lookup and intersection, so rejected
                    // entities cost no geometry work.
                    if (!predicate.Invoke(potential))
                        continue;

                    Circle potentialCircle = mInsertedEntityCircles[potential];

                    Real? intersectionDistance = source.GetIntersectionDistance(potentialCircle);
                    Real distanceMetric = intersectionDistance.GetValueOrDefault();
                    // A candidate is skipped when it has no intersection, a metric at or below the
                    // lower bound, above the upper bound, or above the best so far. An equal
                    // metric is not skipped, so on a tie the later candidate replaces the earlier
                    // one.
                    if (!intersectionDistance.HasValue ||
                       (distanceMetric <= minDistanceSquared) ||
                       (distanceMetric > maxDistanceSquared) ||
                       (distanceMetric > closestDistance))
                    {
                        continue;
                    }

                    found = true;
                    closestDistance = distanceMetric;
                    closest = potential;
                }
                return found;
            }
        }

        [Invasive]
        [Obsolete("This method should only be called internally.")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            int checksum = 0;
            unchecked
            {
                return checksum;
            }
        }
    }
}
