/*
 * Sends a target search to the finder registered for the exact runtime type of the attributes, and
 * for abilities trims the found targets by squared distance weighted by facing. The finder table,
 * proximity service and profiler are static, shared by every simulation in the process, and
 * reference counted through Initialize and Shutdown. Find and FindTargetsForAbility therefore work
 * only while at least one user is initialized. Area-of-effect attributes search a circle of their
 * travel range around the search position.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Carbon.Simulation
{
    /// <summary>
    /// Helper visitor that determines how to find targets given an attack request.
    /// </summary>
    public static class TargetFinderHelper
    {
        /// <summary>
        /// Every registered finder has this shape: it reads the attributes and the context and adds
        /// what it finds to the given collection.
        /// </summary>
        public delegate void TargetFinderDelegate(TargetFinderAttributesBase attributes,
                                                  TargetFinderContext       context,
                                                  Collection<Target<Sim>>   targetCollectionToPopulate);
                                                       
        /// <summary>
        /// Built by the first Initialize and set to null by the last Shutdown, so a Find outside
        /// that window has no table to look up.
        /// </summary>
        private static Dictionary<Type, TargetFinderDelegate> sTargetFinderMap;
        /// <summary>
        /// The targets are searched in the target collections of the simulation that initialized
        /// this helper first.
        /// </summary>
        private static EntityProximityService sEntityProximityService;
        private static ScopeBasedProfiler<SimProfilerCategory> sProfiler;
        /// <summary>
        /// The simulations of the process that use this helper: the first to initialize sets it
        /// up, the last to shut down ends it.
        /// </summary>
        private static int sUsers;
        private static readonly Collection<Entity<Sim>> sEntityScratchpad = new Collection<Entity<Sim>>(64);

        [Invasive]
        [Obsolete("This method should only be called internally.")]
        public static void Initialize(EntityProximityService entityProximityService, ScopeBasedProfiler<SimProfilerCategory> profiler)
        {
            // Post-increment means only the first caller sees zero and builds the state. With two
            // simulations the count goes from 0 to 1 (built), then from 1 to 2 (returns at once).
            if (sUsers++ > 0)
            {
                return;
            }

            // Each first initialization builds a fresh table, so registrations never carry over
            // from an earlier run.
            sTargetFinderMap = new Dictionary<Type, TargetFinderDelegate>();
            sEntityScratchpad.Clear();

            sEntityProximityService = entityProximityService;
            sProfiler               = profiler;

            // The closest finder throws NotSupportedException, so only area-of-effect attributes
            // yield results.
            sTargetFinderMap[typeof(ClosestTargetFinderAttributes)] = FindForClosestTargetFinderAttributes;
            sTargetFinderMap[typeof(AreaOfEffectTargetFinderAttributes)] = FindForAreaOfEffectTargetFinderAttributes;
        }

        [Invasive]
        [Obsolete("This method should only be called internally.")]
        public static void Shutdown()
        {
            // Pre-decrement means only the call that brings the count to zero tears down. With two
            // users, the first Shutdown leaves the count at 1 and keeps everything in place.
            if (--sUsers > 0)
            {
                return;
            }

            sTargetFinderMap.Clear();
            sTargetFinderMap = null;
            sEntityScratchpad.Clear();

            sEntityProximityService = null;
            sProfiler               = null;
        }

        [Image]
        public static void Find(TargetFinderAttributesBase targetFinderAttributes,
                                TargetFinderContext       context,
                                Collection<Target<Sim>>   targetCollectionToPopulate)
        {
            // The using scope closes the profiler range even when no finder is registered and the
            // exception below is thrown.
            using (sProfiler.CookedCPUScope(SimProfilerCategory.Simulation, SimProfilerStage.TargetFinderHelper_Find))
            {
                Type targetFinderType = targetFinderAttributes.GetType();
                // The key is the exact runtime type, so an attributes class derived from a
                // registered one finds no entry and reaches the NotImplementedException.
                if (sTargetFinderMap.TryGetValue(targetFinderType, out TargetFinderDelegate targetFinderDelegate))
                {
                    targetFinderDelegate(targetFinderAttributes, context, targetCollectionToPopulate);
                }
                else
                {
                    throw new NotImplementedException($"No implementation for targeting state requesting '{targetFinderType}'.");
                }
            }
        }

        [Invasive]
        [Obsolete("This method should only be called internally.")]
        public static void FindTargetsForAbility(Entity<Sim>               issueToEntity,
                                                 TargetFinderAttributesBase targetFinderAttributes,
                                                 int                       numTargets,
                                                 Collection<Target<Sim>>   scratchpad)
        {
            // Debug.Assert runs only in debug builds, so a release build goes on to read the
            // position without this check.
            Debug.Assert(issueToEntity.HasComponent<PositionComponent>(), $"{issueToEntity} must have position to issue ability.");
            // The context takes the entity's own position and marks a direction only if the entity
            // has an OrientationComponent.
            TargetFinderContext context = new TargetFinderContext(issueToEntity);
            FindTargetsForAbility(context, targetFinderAttributes, numTargets, scratchpad);
        }

        /// <summary>
        /// Runs Find into the cleared scratchpad and trims the result only when more than one
        /// target was found. A request for one target keeps the entry with the largest
        /// facing-weighted value; any other count picks entries with the smallest weighted value,
        /// pass by pass.
        /// </summary>
        [Invasive]
        [Obsolete("This method should only be called internally.")]
        public static void FindTargetsForAbility(TargetFinderContext         context,
                                                 TargetFinderAttributesBase  targetFinderAttributes,
                                                 int                         numTargets,
                                                 Collection<Target<Sim>>     scratchpad)
        {
            sProfiler.CookedCPUBegin(SimProfilerCategory.Simulation, SimProfilerStage.TargetFinderHelper_FindTargetsForAbility);

            // Find the entities that qualify for ability issuance.
            scratchpad.Clear();
            // The scratchpad was just cleared, so after this call it holds only what this search
            // added.
            Find(targetFinderAttributes, context, scratchpad);

            int found = scratchpad.Count;

            // Sort based on distance.
            Vector2 sourcePosition = context.SearchPosition;
            // The forward unit vector of the search direction, used to weight each squared
            // distance by where the target lies relative to that direction.
            Vector2 searchDirectionVector = context.SearchDirection.Forward;
            
            // With zero or one target there is nothing to choose, so the scratchpad is left as
            // found.
            if (found > 1)
            {
                if (numTargets == 1)
                {
                    Target<Sim> furthestDistance = scratchpad[0];
                    // The first entry seeds the maximum with its unweighted squared distance; the
                    // loop then compares weighted values, including a weighted value for that same
                    // entry.
                    Real furthest = (sourcePosition - furthestDistance.TargetPosition.XZ).SqrMagnitude;
                    
                    foreach (Target<Sim> target in scratchpad)
                    {
                        Real newDistance = (sourcePosition - target.TargetPosition.XZ).SqrMagnitude;
                        // The weight is the dot product of the unit direction to the target with
                        // the forward vector, plus one, ranging from 0 straight behind to 2
                        // straight ahead. For targets 3 units away: ahead gives 9 × 2 = 18, to the
                        // side 9 × 1 = 9, behind 9 × 0 = 0.
                        newDistance *= (Vector2.Dot( (target.TargetPosition.XZ - sourcePosition).Normalized, searchDirectionVector) + 1);
                        
                        // Strictly greater keeps the earliest entry on a tie, and the scratchpad
                        // ends up holding just the one kept target.
                        if (newDistance > furthest)
                        {
                            furthest = newDistance;
                            furthestDistance = target;
                        }
                    }

                    scratchpad.Clear();
                    scratchpad.Add(furthestDistance);
                }
                else
                {
                    // Find smallest vector magnitudes.
                    for (int i = 0; i < numTargets; i++)
                    {
                        // Each pass seeds its minimum from entry 0, using its unweighted squared
                        // distance and index 0, whatever that entry now holds.
                        Target<Sim> lowestDistance = scratchpad[0];
                        int lowestIndex = 0;
                        Real lowest = (sourcePosition - lowestDistance.TargetPosition.XZ).SqrMagnitude;
                    
                        for (int j = 0; j < found; j++)
                        {
                            Target<Sim> target = scratchpad[j];
                            // Entries chosen in earlier passes were overwritten with None and are
                            // skipped here.
                            if (!target.TargetIsValid)
                                continue;
                        
                            Real newDistance = (sourcePosition - target.TargetPosition.XZ).SqrMagnitude;
                            newDistance *= (Vector2.Dot( (target.TargetPosition.XZ - sourcePosition).Normalized, searchDirectionVector) + 1);
                            
                            // Strictly less keeps the earliest index on a tie, so equal weighted
                            // values resolve in scratchpad order.
                            if (newDistance < lowest)
                            {
                                lowest = newDistance;
                                lowestDistance = target;
                                lowestIndex = j;
                            }
                        }
                        // Marking the chosen target invalid excludes it from later passes; a target
                        // is a value, so its place in the scratchpad is marked.
                        scratchpad[lowestIndex] = Target<Sim>.None;
                    }

                    // Now we have a bunch of invalid targets.  Remove the invalid ones
                    scratchpad.RemoveIfAndAppendRemoved(target => !target.TargetIsValid, out var removalBuffer);
                    removalBuffer.Clear();
                }
            }

            // Closes the profiler range opened at the top of the method.
            sProfiler.CookedCPUEnd(SimProfilerCategory.Simulation, SimProfilerStage.TargetFinderHelper_FindTargetsForAbility);
        }

        private static void FindForAreaOfEffectAttributes(TargetFinderAttributesBase attributes,
                                                          TargetFinderContext context,
                                                          Collection<Target<Sim>> targetCollectionToPopulate)
        {
            sProfiler.CookedCPUBegin(SimProfilerCategory.Simulation, SimProfilerStage.TargetFinderHelper_FindForAreaOfEffectAttributes);

            AreaOfEffectTargetFinderAttributes AOEAttributes = (AreaOfEffectTargetFinderAttributes)attributes;
            
            sEntityProximityService.FindTargetsInAreaOfEffect(Circle.From(context.SearchPosition, AOEAttributes.TravelRange),
                                                              targetCollectionToPopulate);

            sProfiler.CookedCPUEnd(SimProfilerCategory.Simulation, SimProfilerStage.TargetFinderHelper_FindForAreaOfEffectAttributes);
        }

        private static void FindForClosestTargetFinderAttributes(TargetFinderAttributesBase attributes, 
                                                                 TargetFinderContext context, 
                                                                 Collection<Target<Sim>> targetScratchpad)
        {
            throw new NotSupportedException();
        }
        
        private static void FindForAreaOfEffectTargetFinderAttributes(TargetFinderAttributesBase attributes, 
                                                                      TargetFinderContext context, 
                                                                      Collection<Target<Sim>> targetCollectionToPopulate)
        {

            sProfiler.CookedCPUBegin(SimProfilerCategory.Simulation, SimProfilerStage.TargetFinderHelper_FindForAreaOfEffectAttributes);

            AreaOfEffectTargetFinderAttributes AOEAttributes = (AreaOfEffectTargetFinderAttributes)attributes;
            
            // The cast holds because the table maps only AreaOfEffectTargetFinderAttributes to
            // this finder. Found targets are added to the caller's collection from a circle
            // centred on the search position with the travel range as its radius.
            sEntityProximityService.FindTargetsInAreaOfEffect(Circle.From(context.SearchPosition, AOEAttributes.TravelRange),
                                                              targetCollectionToPopulate);

            sProfiler.CookedCPUEnd(SimProfilerCategory.Simulation, SimProfilerStage.TargetFinderHelper_FindForAreaOfEffectAttributes);
        }
    }
}
