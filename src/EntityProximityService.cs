/*
 * Answers spatial targeting queries: entities in a circle or a shape, and the closest or
 * best-ranked entity within a ring. For commander-scoped queries, the targeting commander copies
 * the list of target entity collections it can see into two scratchpads. Each collection is then
 * fetched with the diplomacy state or the predicate and searched. Found entities are appended, or
 * the best candidate is kept across collections. The area-of-effect search instead visits every
 * entity holding a TargetEntityCollection. The scratchpads are shared instance state that each
 * query clears, and every per-collection search runs inside a profiler scope.
 */
using Carbon.Core;
using Carbon.Core.Algorithms;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility;
using Carbon.Core.Utility.Profiler;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class EntityProximityService
    {
        /// <summary>
        /// This is only the starting capacity of the three scratchpads below; nothing in this class
        /// checks it as a bound.
        /// </summary>
        private const int kExpectedMaxNumberOfTargetCollections = 9;
        /// <summary>
        /// CopyTargetEntityCollectionsNonAlloc2 fills this together with
        /// mTargetableEntitiesScratchpad. Entry i here is the argument used when entry i of that
        /// list is invoked for its TargetEntityCollection. It is cleared at the start of each
        /// commander-scoped query, and the query loops are bounded by its count.
        /// </summary>
        private readonly Collection<Entity<Sim>> mTargetEntityCollectionOwnerScratchpad = new(kExpectedMaxNumberOfTargetCollections);
        /// <summary>
        /// These are the entities on which GetTargetEntityCollectionNonAlloc is invoked, paired by
        /// index with the owner scratchpad. Like the other scratchpads it is instance state, so two
        /// queries on one service must not run at once, or one would overwrite the other's entries.
        /// </summary>
        private readonly Collection<Entity<Sim>> mTargetableEntitiesScratchpad = new(kExpectedMaxNumberOfTargetCollections);
        /// <summary>
        /// Each private helper opens one scope on this, so time is split by query kind and by
        /// collection searched.
        /// </summary>
        private readonly ScopeBasedProfiler<SimProfilerCategory> mProfiler;
        /// <summary>
        /// Holds the entities an area-of-effect search finds before they become targets.
        /// </summary>
        private readonly Collection<Entity<Sim>> mFoundEntitiesScratchpad = new(kExpectedMaxNumberOfTargetCollections);
        /// <summary>
        /// The simulation, among whose entities the holders of target entity collections are.
        /// </summary>
        private readonly EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        /// <summary>
        /// How an entity stands in the partitions: one that cannot move keeps its place, one that
        /// moves is placed anew as it goes.
        /// </summary>
        public enum ProximityResult
        {
            Static,
            Mobile,
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityProximityService(EntityProcess<Sim, SimCreationPayload> entityProcess, ScopeBasedProfiler<SimProfilerCategory> profiler)
        {
            mEntityProcess = entityProcess;
            mProfiler = profiler;
        }

        /// <summary>
        /// An entity with a mover is mobile, any other static.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProximityResult GetProximity(Entity<Sim> entity)
        {
            return entity.HasComponent<MovementStateComponent>() ? ProximityResult.Mobile : ProximityResult.Static;
        }

        /// <summary>
        /// Appends a target for every entity of every target entity collection (commanders' and
        /// the commanderless one alike) whose circle overlaps the area.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FindTargetsInAreaOfEffect(Circle area, Collection<Target<Sim>> targetCollectionToPopulate)
        {
            // Cleared first so entries left from any earlier use cannot end up in this result.
            mFoundEntitiesScratchpad.Clear();
            // Every holder of a TargetEntityCollection is visited, with no commander or diplomacy
            // selection.
            foreach (Entity<Sim> owner in mEntityProcess.EntitySystem.Query().HasAll<TargetEntityCollection>())
            {
                // With a search range of zero the query uses the area's circle as given, which
                // matches the overlap rule in the summary.
                FindWithinRange(owner.GetComponent<TargetEntityCollection>(), area, Real.Zero, mFoundEntitiesScratchpad, mProfiler);
            }

            // Targets are appended, so whatever targetCollectionToPopulate already held stays. The
            // count is read once because the scratchpad does not change inside the loop.
            for (int i = 0, count = mFoundEntitiesScratchpad.Count; i < count; ++i)
            {
                targetCollectionToPopulate.Add(Target<Sim>.Create(mFoundEntitiesScratchpad[i]));
            }
            // Emptied again so the service holds no entity references between calls.
            mFoundEntitiesScratchpad.Clear();
        }

        /// <summary>
        /// Appends to foundEntities every entity within searchRange of source, drawn from each
        /// target entity collection the targeting commander exposes for diplomacyState.
        /// foundEntities is not cleared, so several calls accumulate results. If the commander
        /// cannot copy its collections, the call asserts and returns having added nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FindEntitiesWithinProximity<TPredicate>(Circle source,
                                                            Real searchRange,
                                                            Collection<Entity<Sim>> foundEntities,
                                                            Entity<Sim> targetingCommander,
                                                            DiplomacyState diplomacyState,
                                                            TPredicate predicate)
                                                            where TPredicate : IPredicate<Entity<Sim>>
        {
            mTargetEntityCollectionOwnerScratchpad.Clear();

            // Fills both scratchpads in step: the owners and the entities to invoke. A false
            // result means the commander's entity type cannot answer.
            bool success = targetingCommander.Invoke(CommanderEntityTypeLogic.CopyTargetEntityCollectionsNonAlloc2,
                                                    mTargetEntityCollectionOwnerScratchpad,
                                                    mTargetableEntitiesScratchpad);

            if (!success)
            {
                Assert.Fail($"{nameof(targetingCommander)} does not have an indexable underlying entity type");

                return;
            }

            for (int i = 0, count = mTargetEntityCollectionOwnerScratchpad.Count; i < count; ++i)
            {
                // Each collection is fetched from entry i of the targetable list, using owner i
                // and the diplomacy state. It is then searched with the same circle and range as
                // every other collection.
                TargetEntityCollection targetEntityCollection = mTargetableEntitiesScratchpad[i]
                        .Invoke(CommanderEntityTypeLogic.GetTargetEntityCollectionNonAlloc,
                                                mTargetEntityCollectionOwnerScratchpad[i],
                                                diplomacyState);

                FindWithinRange(targetEntityCollection,
                                source,
                                searchRange,
                                foundEntities,
                                mProfiler);
            }
        }

        /// <summary>
        /// Works like FindEntitiesWithinProximity but takes any struct shape query. The collections
        /// come from the predicate's targeting commander, and the predicate is handed on when each
        /// collection is fetched. Results are appended to foundEntities.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FindEntitiesInShape<TTargetFilterPredicate, TQuery>(TQuery shape,
                                                                        Collection<Entity<Sim>> foundEntities,
                                                                        TTargetFilterPredicate targetPredicate)
                                                                        where TTargetFilterPredicate : ITargetFilterPredicate<Sim>
                                                                        where TQuery : struct, IShapeQuery
        {
            mTargetEntityCollectionOwnerScratchpad.Clear();

            // The commander whose visible collections are searched comes from the predicate rather
            // than from a separate argument.
            bool success = targetPredicate.TargetingCommander.Invoke(CommanderEntityTypeLogic.CopyTargetEntityCollectionsNonAlloc2,
                                               mTargetEntityCollectionOwnerScratchpad,
                                               mTargetableEntitiesScratchpad);

            if (!success)
            {
                Assert.Fail($"{nameof(targetPredicate.TargetingCommander)} does not have an indexable underlying entity type");

                return;
            }

            for (int i = 0, count = mTargetEntityCollectionOwnerScratchpad.Count; i < count; ++i)
            {
                TargetEntityCollection targetEntityCollection = mTargetableEntitiesScratchpad[i]
                        .Invoke(CommanderEntityTypeLogic.GetTargetEntityCollectionNonAlloc,
                                mTargetEntityCollectionOwnerScratchpad[i],
                                targetPredicate);

                // TQuery is a struct type argument, so passing it through the generic helper
                // involves no boxing.
                FindInShape(targetEntityCollection,
                            shape,
                            foundEntities,
                            mProfiler);
            }
        }

        /// <summary>
        /// The closest-entity search with the inner bound fixed at zero; see
        /// FindClosestEntityWithinRing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FindClosestEntityWithinRadius<TTargetFilterPredicate>(Circle source,
                                                                          Real radius,
                                                                          TTargetFilterPredicate targetPredicate,
                                                                          out Entity<Sim> closestEntity)
                                                                          where TTargetFilterPredicate : ITargetFilterPredicate<Sim>
        {
            FindClosestEntityWithinRing(source,
                                        Real.Zero,
                                        radius,
                                        targetPredicate,
                                        out closestEntity);
        }

        /// <summary>
        /// Sets closestEntity to the nearest candidate across all of the commander's visible
        /// collections, using each collection's TryFindClosestEntity with minRadius and maxRadius.
        /// It stays Entity&lt;Sim&gt;.Null when the commander has no collections, when none beats
        /// the starting distance, or when the commander cannot copy its collections.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FindClosestEntityWithinRing<TTargetFilterPredicate>(Circle source,
                                                                        Real minRadius,
                                                                        Real maxRadius,
                                                                        TTargetFilterPredicate targetPredicate,
                                                                        out Entity<Sim> closestEntity)
                                                                        where TTargetFilterPredicate : ITargetFilterPredicate<Sim>
        {
            // The starting pair is Null and the largest Real, so the first distance below
            // Real.MaxValue replaces them.
            closestEntity = Entity<Sim>.Null;
            Real closestDistance = Real.MaxValue;

            mTargetEntityCollectionOwnerScratchpad.Clear();

            bool success = targetPredicate.TargetingCommander.Invoke(CommanderEntityTypeLogic.CopyTargetEntityCollectionsNonAlloc2,
                                                        mTargetEntityCollectionOwnerScratchpad,
                                                        mTargetableEntitiesScratchpad);

            if (!success)
            {
                Assert.Fail($"{nameof(source)} does not have an indexable underlying entity type");

                return;
            }

            for (int i = 0, count = mTargetEntityCollectionOwnerScratchpad.Count; i < count; ++i)
            {
                TargetEntityCollection targetEntityCollection = mTargetableEntitiesScratchpad[i]
                        .Invoke(CommanderEntityTypeLogic.GetTargetEntityCollectionNonAlloc,
                                mTargetEntityCollectionOwnerScratchpad[i],
                                targetPredicate);

                // The returned bool is not read; only the out distance decides below whether this
                // candidate replaces the current one.
                TryFindClosestTarget(targetEntityCollection,
                                     source,
                                     minRadius,
                                     maxRadius,
                                     targetPredicate,
                                     mProfiler,
                                     out Entity<Sim> possibleTargetEntity,
                                     out Real possibleTargetDistance);

                // The strict comparison keeps the earlier collection on a tie. With distances 5, 3
                // and 3 from three collections, the entity from the second collection is kept.
                if (possibleTargetDistance < closestDistance)
                {
                    closestEntity = possibleTargetEntity;
                    closestDistance = possibleTargetDistance;
                }
            }
        }

        /// <summary>
        /// The best-entity search with the inner bound fixed at zero; see FindBestEntityWithinRing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FindBestEntityWithinRadius<TTargetFilterPredicate>(Circle source,
                                                                       Real radius,
                                                                       byte minTargetPriority,
                                                                       TTargetFilterPredicate targetPredicate,
                                                                       out Entity<Sim> bestEntity)
                                                                       where TTargetFilterPredicate : ITargetFilterPredicate<Sim>
        {
            FindBestEntityWithinRing(source,
                                     Real.Zero,
                                     radius,
                                     minTargetPriority,
                                     targetPredicate,
                                     out bestEntity);
        }

        /// <summary>
        /// Sets bestEntity to the entity the collections rank best, given minTargetPriority and the
        /// ring bounds, or leaves it Entity&lt;Sim&gt;.Null. The running best priority and distance
        /// are shared by ref across all collections. Each collection is therefore compared against
        /// the best found in any earlier collection, not only against its own entities.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FindBestEntityWithinRing<TTargetFilterPredicate>(Circle source,
                                                                     Real minRadius,
                                                                     Real maxRadius,
                                                                     byte minTargetPriority,
                                                                     TTargetFilterPredicate targetPredicate,
                                                                     out Entity<Sim> bestEntity)
                                                                     where TTargetFilterPredicate : ITargetFilterPredicate<Sim>
        {
            bestEntity = Entity<Sim>.Null;
            // Priority zero and the largest distance form the running best that the first
            // candidate is measured against.
            byte bestTargetPriority = 0;
            Real bestTargetDistance = Real.MaxValue;

            mTargetEntityCollectionOwnerScratchpad.Clear();

            bool success = targetPredicate.TargetingCommander.Invoke(CommanderEntityTypeLogic.CopyTargetEntityCollectionsNonAlloc2,
                                                        mTargetEntityCollectionOwnerScratchpad,
                                                        mTargetableEntitiesScratchpad);

            if (!success)
            {
                Assert.Fail($"{nameof(source)} does not have an indexable underlying entity type");

                return;
            }

            for (int i = 0, count = mTargetEntityCollectionOwnerScratchpad.Count; i < count; ++i)
            {
                TargetEntityCollection targetEntityCollection = mTargetableEntitiesScratchpad[i]
                        .Invoke(CommanderEntityTypeLogic.GetTargetEntityCollectionNonAlloc,
                                mTargetEntityCollectionOwnerScratchpad[i],
                                targetPredicate);

                // bestTargetPriority and bestTargetDistance are passed by ref, so an improvement
                // in this collection raises the bar for the next one.
                TryFindBestTarget(targetEntityCollection,
                                  source,
                                  minRadius,
                                  maxRadius,
                                  minTargetPriority,
                                  targetPredicate,
                                  mProfiler,
                                  ref bestTargetPriority,
                                  ref bestTargetDistance,
                                  out Entity<Sim> possibleBestTargetEntity);

                // A valid out entity is treated as an improvement on the running best and replaces
                // bestEntity. An invalid one leaves the earlier pick in place.
                if (possibleBestTargetEntity.IsValid)
                {
                    bestEntity = possibleBestTargetEntity;
                }
            }
        }

        /// <summary>
        /// Wraps the circle query in a profiler scope. The using declaration keeps the scope open
        /// until the method returns, so the whole query is timed. Found entities go into
        /// foundCollection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FindWithinRange(TargetEntityCollection targetEntityCollection,
                                            Circle source,
                                            Real searchRange,
                                            Collection<Entity<Sim>> foundCollection,
                                            ScopeBasedProfiler<SimProfilerCategory> profiler)
        {
            using var s = profiler.Scope(SimProfilerCategory.EntityProximityService_FindWithinRange);

            targetEntityCollection.FindWithinQuery(new CircleQuery(source,
                                                                    searchRange),
                                                    foundCollection);
        }

        /// <summary>
        /// Same as FindWithinRange but for an arbitrary shape, timed under its own profiler
        /// category.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FindInShape<TShapeQuery>(TargetEntityCollection targetEntityCollection,
                                                     TShapeQuery shape,
                                                     Collection<Entity<Sim>> foundCollection,
                                                     ScopeBasedProfiler<SimProfilerCategory> profiler)
                                                     where TShapeQuery : IShapeQuery
        {
            using var s = profiler.Scope(SimProfilerCategory.EntityProximityService_FindInShape);

            targetEntityCollection.FindWithinQuery(shape, foundCollection);
        }

        /// <summary>
        /// A profiled pass-through to the collection's closest-entity search; its result and out
        /// values are returned unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryFindClosestTarget<TPredicate>(TargetEntityCollection targetEntityCollection,
                                                             Circle source,
                                                             Real minDistance,
                                                             Real maxDistance,
                                                             TPredicate predicate,
                                                             ScopeBasedProfiler<SimProfilerCategory> profiler,
                                                             out Entity<Sim> closestTarget,
                                                             out Real closestDistance)
                                                             where TPredicate : IPredicate<Entity<Sim>>
        {
            using var s = profiler.Scope(SimProfilerCategory.EntityProximityService_TryFindClosestTarget);

            return targetEntityCollection.TryFindClosestEntity(source, minDistance, maxDistance, predicate, out closestTarget, out closestDistance);
        }

        /// <summary>
        /// A profiled pass-through to the collection's best-entity search. The ref priority and
        /// distance are handed on so the collection can update the running best.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryFindBestTarget<TPredicate>(TargetEntityCollection targetEntityCollection,
                                                          Circle source,
                                                          Real minDistance,
                                                          Real maxDistance,
                                                          byte minTargetPriority,
                                                          TPredicate predicate,
                                                          ScopeBasedProfiler<SimProfilerCategory> profiler,
                                                          ref byte currentBestTargetPriority,
                                                          ref Real currentBestTargetDistance,
                                                          out Entity<Sim> bestTarget)
                                                         where TPredicate : IPredicate<Entity<Sim>>
        {
            using var s = profiler.Scope(SimProfilerCategory.EntityProximityService_TryFindBestTarget);

            return targetEntityCollection.TryFindBestEntity(source, minDistance, maxDistance, minTargetPriority, predicate, ref currentBestTargetPriority, ref currentBestTargetDistance, out bestTarget);
        }
    }
}
