/*
 * Static front for targeting queries. Initialize stores a commanderless faction entity and the
 * proximity service, Shutdown clears both, and the query methods in between forward their
 * arguments to the proximity service or to CommanderRelationHelper. Because the references are
 * static, every caller in the process shares whichever service was set last, and a query before
 * Initialize or after Shutdown reaches a null service.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Algorithms;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Class designed to encapsulate the commonly used queries used by the
    /// targeting system to simplify multi-threading opportunities by avoiding
    /// misunderstandings of the query classes by multiple threads.
    /// 
    /// - This class maintains a static data structure for queries
    /// for commonly used code patterns.
    /// </summary>
    public static partial class TargetingQueryHelper
    {
        /// <summary>
        /// This points to a faction entity that has no diplomacy states toward
        /// any other faction because they don't have a commander. The commander
        /// refers to the primary system that groups Sims together in most situations.
        /// </summary>
        private static Entity<Sim> sCommanderlessTargets;
        /// <summary>
        /// Set by Initialize, read by each Find method, and null outside the span between
        /// Initialize and Shutdown.
        /// </summary>
        private static EntityProximityService sEntityProximityService;

        [Invasive]
        [Obsolete("This method should only be called internally.")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize(Entity<Sim> commanderlessTargets, EntityProximityService entityProximityService)
        {
            // A later Initialize simply overwrites both references; there is no count of users.
            sCommanderlessTargets  = commanderlessTargets;
            sEntityProximityService = entityProximityService;
        }

        [Invasive]
        [Obsolete("This method should only be called internally.")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Shutdown()
        {
            sCommanderlessTargets  = null;
            sEntityProximityService = null;
        }

        [Image]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetTargetCollectionOwnersWithDiplomacyStateForCommander(Entity<Sim>            commanderToCheck,
                                                                                   Collection<Entity<Sim>> entityCollection,
                                                                                   DiplomacyState          diplomacyState)
        {
            // The arguments are handed on in a different order: the commander, then the diplomacy
            // state, then the collection to fill.
            CommanderRelationHelper.FillCommandersWithDiplomacyState(commanderToCheck, diplomacyState, entityCollection);
        }

        /// <summary>
        /// TQuery must be a struct implementing IShapeQuery; the shape and the caller's predicate
        /// go to the proximity service unchanged, and found entities are placed in foundEntities
        /// there.
        /// </summary>
        [Image]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FindEntitiesInShape<TTargetFilterPredicate, TQuery>(TQuery shape, Collection<Entity<Sim>> foundEntities, TTargetFilterPredicate targetPredicate)
            where TTargetFilterPredicate : ITargetFilterPredicate<Sim>
            where TQuery : struct, IShapeQuery
        {
            sEntityProximityService.FindEntitiesInShape(shape, foundEntities, targetPredicate);
        }

        /// <summary>
        /// Searches around the source with a single radius. The minimum priority and the predicate
        /// are passed to the service, and bestEntity is whatever the service reports.
        /// </summary>
        [Image]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FindBestEntityWithinRadius<TTargetFilterPredicate>(Circle                 source,
                                                                              Real                   radius,
                                                                              byte                   minTargetPriority,
                                                                              TTargetFilterPredicate targetPredicate,
                                                                              out Entity<Sim> bestEntity)
            where TTargetFilterPredicate : ITargetFilterPredicate<Sim>                                                              
        {
            sEntityProximityService.FindBestEntityWithinRadius(source, radius, minTargetPriority, targetPredicate, out bestEntity);
        }

        /// <summary>
        /// Like the radius search, but passes both a minimum and a maximum radius so the service
        /// searches a ring rather than a full circle.
        /// </summary>
        [Image]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FindBestEntityWithinRing<TTargetFilterPredicate>(Circle              source,
                                                                            Real                minRadius,
                                                                            Real                maxRadius,
                                                                            byte                minTargetPriority,
                                                                            TTargetFilterPredicate targetPredicate,
                                                                            out Entity<Sim>     bestEntity)
            where TTargetFilterPredicate : ITargetFilterPredicate<Sim>
        {
            sEntityProximityService.FindBestEntityWithinRing(source, minRadius, maxRadius, minTargetPriority, targetPredicate, out bestEntity);
        }
    }
}
