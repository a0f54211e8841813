/*
 * Moves an entity, or a group around it, to a spot near a target, and refuses spots too far from
 * the intended destination. GetSearchPosition and GetTeleportDestination pick opposite ends of the
 * source–target pair. HandleIndividualTeleport moves one entity straight to a clamped walkable
 * spot. HandleGroupTeleport builds a faction-aware companion finder, gathers entities, unwrapping
 * encompassing ones, and moves each with its offset from the search position kept. Both paths go
 * through TryTeleportEntity, which resolves a destination, checks the squared distance against the
 * squared radius, then teleports and clears ability queues.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Carbon.Core.Special;
using Carbon.Core.Utility;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Teleports entities to a destination around the target
    /// </summary>
    public sealed class TeleportEntityToTargetAction : AccessoryActionBase<TeleportEntityToTargetActionProvider>
    {
        [CarbonProcess(CustomName =nameof(TeleportEntityToTargetAction))]
        protected sealed override ActionResult OnExecute(Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, 
                                                            ActionDependencies dependencies, ActionThread thread)
        {
            return ActionResult.Succeeded;
        }
        
        /// <summary>
        /// Takes maxPlacementRadius unsquared, while the helpers below expect a squared radius. As
        /// written it returns Succeeded for every input.
        /// </summary>
        [CarbonProcess(CustomName =nameof(TeleportEntityToTargetAction))]
        public static ActionResult Execute(Entity<Sim> sourceEntity, Target<Sim> target, ActionEntitySelection entityToTeleportSelection,
            TargetFinderAttributesBase targetFinder, PathfindingDataLayer pathfindindData, GridRect gridRect,
            Real maxPlacementRadius, IEventBroadcaster eventBroadcaster)
        {
            return ActionResult.Succeeded;
        }

        [CarbonProcess(CustomName =nameof(TeleportEntityToTargetAction))]
        private static Vector2 GetSearchPosition(Entity<Sim> sourceEntity, Target<Sim> target, ActionEntitySelection entityToTeleportSelection)
        {
            // Teleporting the source searches around the source; any other selection value, not
            // only one naming the target, searches around the target.
            if (entityToTeleportSelection == ActionEntitySelection.Source)
            {
                return sourceEntity.Position;
            }

            return target.Position;
        }

        [CarbonProcess(CustomName =nameof(TeleportEntityToTargetAction))]
        private static Vector2 GetTeleportDestination(Entity<Sim> sourceEntity, Target<Sim> target, ActionEntitySelection entityToTeleport)
        {
            // This mirrors GetSearchPosition. A source teleport lands at the target, and any other
            // selection lands at the source, so teleporting the target pulls it to the source.
            if (entityToTeleport == ActionEntitySelection.Source)
            {
                return target.Position;
            }

            return sourceEntity.Position;
        }

        [CarbonProcess(CustomName =nameof(TeleportEntityToTargetAction))]
        private static ActionResult HandleIndividualTeleport(
            Entity<Sim> sourceEntity,
            Target<Sim> target,
            ActionEntitySelection entityToTeleportSelection,
            Vector2 rawTeleportDestination,
            Vector2 searchPosition,
            Real sqrMaxPlacementRadius,
            PathfindingDataLayer pathfindindData,
            GridRect gridRect,
            IEventBroadcaster eventBroadcaster)
        {
            // Source moves the source entity. Every other selection moves target.Entity, whose
            // validity is not checked here.
            var entityToTeleport = (entityToTeleportSelection == ActionEntitySelection.Source) ? sourceEntity : target.Entity;

            // With useOffSet false, the entity lands at the raw destination clamped into walkable
            // space rather than at a random spot. clearAbilityOrders is true, so its queued
            // abilities are dropped.
            var success = TryTeleportEntity(entityToTeleport, rawTeleportDestination, searchPosition, pathfindindData, gridRect, sqrMaxPlacementRadius, false, true, eventBroadcaster);
            // A resolved spot outside the placement radius fails the action and leaves the entity
            // where it was.
            return success ? ActionResult.Succeeded : ActionResult.Failed;
        }

        [CarbonProcess(CustomName =nameof(TeleportEntityToTargetAction)+nameof(HandleGroupTeleport))]
        private static ActionResult HandleGroupTeleport(Entity<Sim> sourceEntity,
            TargetFinderAttributesBase targetFinder,
            Vector2 rawTeleportDestination,
            Vector2 searchPosition,
            Real sqrMaxPlacementRadius,
            PathfindingDataLayer pathfindindData,
            GridRect gridRect,
            IEventBroadcaster eventBroadcaster)
        {
            // Without a finder there is no way to choose companions, so the group teleport fails
            // with an error and nobody moves.
            if (targetFinder == null)
            {
                Debug.LogError("Trying to teleport a group of entities, but missing a target finder!");
                return ActionResult.Failed;
            }

            // The faction edits below are made on this new finder, which is built from the
            // configured finder and the source's ID.
            var companionFinder = new TargetFinderAttributesBase(targetFinder, sourceEntity.ID);

            var factionGroup = sourceEntity.Get<FactionGroup>();
            if (companionFinder.UsingFactionFilter == false && factionGroup != null)
            {
                // Automatically add a faction filter if the source has a faction when targeting
                // so by default all teleports are only for units on the same team
                companionFinder.AllegianceFilter.Allegiance = Alliance.Friendly;
                // Together with the line above, this makes the default group same-team only, but
                // only when the source has a FactionGroup and the configured finder had no faction
                // filter.
                companionFinder.UsingFactionFilter = true;
            }

            // Could also check if player has uses faction since SetFaction returns true for players
            if (companionFinder.UsingFactionFilter && factionGroup == null)
            {
                // This is reached only when the configured finder already filtered by faction,
                // because the automatic filter above needs a FactionGroup that is absent here.
                Debug.LogError("Trying to teleport a group of entities with a source entity without a faction. Teleporting only the source entity.");
                // Returns Failed with no entity moved, including the source.
                return ActionResult.Failed;
            }

            // Set once any entity lands, so a single success among many makes the group succeed.
            // An empty search leaves it false and yields Failed.
            var teleported = false;

            // Teleport close companions around the unit.
            using (Collections.Scoped<Collection<Target<Sim>>>(out var entitiesInRange))
            {
                // The collection is scoped to the using block, so no target from it should be kept
                // after the block ends.
                FindEntitiesToTeleport(sourceEntity, companionFinder, searchPosition, entitiesInRange);

                // Teleport all entities found

                foreach (var target in entitiesInRange)
                {
                    var entity = target.Entity;
                    // Targets that became invalid since the search are skipped without failing the
                    // whole group.
                    if (entity.IsValid == false)
                    {
                        continue;
                    }

                    // With useOffSet true, each companion keeps its offset from the search
                    // position. Each is checked against the radius independently, so some may move
                    // while others stay.
                    if (TryTeleportEntity(entity, rawTeleportDestination, searchPosition, pathfindindData, gridRect, sqrMaxPlacementRadius, true, true, eventBroadcaster))
                    {
                        teleported = true;
                    }
                }
            }

            return teleported ? ActionResult.Succeeded : ActionResult.Failed;
        }

        [CarbonProcess(CustomName =nameof(TeleportEntityToTargetAction)+nameof(TryTeleportEntity))]
        private static bool TryTeleportEntity(Entity<Sim> entity, Vector2 rawTeleportDestination, Vector2 searchPosition, PathfindingDataLayer pathfindingData, GridRect gridRect, Real sqrMaxPlacementRadius, bool useOffSet, bool clearAbilityOrders, IEventBroadcaster eventBroadcaster)
        {
            var teleportDestination = ResolveTeleportDestination(entity, rawTeleportDestination, searchPosition, pathfindingData, gridRect, useOffSet);
            // Distance is measured from the raw destination, not from the entity's current
            // position, and stays squared, so sqrMaxPlacementRadius must already be squared.
            var sqrDistance = Vector2.SqrDistance(teleportDestination, rawTeleportDestination);

            // The comparison is strict. For example, with a squared radius of 25, a spot 3 and 4
            // away on the two axes gives exactly 25 and is rejected.
            if (sqrDistance < sqrMaxPlacementRadius)
            {
                TeleportEntity(entity, teleportDestination, clearAbilityOrders, eventBroadcaster);
                return true;
            }

            return false;
        }

        [CarbonProcess(CustomName =nameof(TeleportEntityToTargetAction)+nameof(ResolveTeleportDestination))]
        private static Vector2 ResolveTeleportDestination(Entity<Sim> teleporter, Vector2 rawTeleportDestination, Vector2 searchPosition, PathfindingDataLayer pathfindingData,
            GridRect gridRect, bool useOffset)
        {
            // The search box edge is twice the teleporter's CurrentRange. With CurrentRange 3 the
            // box is 6 wide, and its corner is offset by half of that, 3, so the box is centred on
            // the raw destination.
            var unitSearchSize = teleporter.CurrentRange;
            unitSearchSize *= 2;

            Vector2 teleportDestination;
            var searchRect = new FloatRect(rawTeleportDestination - unitSearchSize / 2, unitSearchSize);

            if (useOffset)
            {
                // Picks a random spot inside the box that the teleporter's traversal flags allow.
                if (!pathfindingData.GetRandomPositionInFloatRectByPathFlags(teleporter.TraversalFlags, searchRect, out teleportDestination))
                {
                    // The inner rect is half the size but keeps the same centre, so this fallback
                    // lands exactly on the raw destination, walkable or not.
                    var innerRect = new FloatRect(searchRect.Center - searchRect.Size / 4, searchRect.Size / 2);
                    teleportDestination = innerRect.Center;
                }

                // Adds the teleporter's offset from the search position, so a unit standing 2 east
                // of it lands 2 east of the chosen spot. The radius check afterwards measures this
                // shifted point, so distant companions can be refused.
                teleportDestination += teleporter.Position - searchPosition;
            }
            else if (!pathfindingData.GetRectForPosition(rawTeleportDestination, teleporter.TraversalFlags, out var teleportSearchRect, gridRect))
            {
                // When no walkable rect is found at the raw destination, it goes to the search
                // position instead.
                teleportDestination = searchPosition;
            }
            else
            {
                // Otherwise the raw destination is clamped into the walkable rect around the
                // raw destination.
                teleportDestination = teleportSearchRect.ClampInside(rawTeleportDestination);
            }

            return teleportDestination;
        }

        /// <summary>
        /// Performs the teleport on the entity.
        /// </summary>
        [CarbonProcess(CustomName =nameof(TeleportEntityToTargetAction)+nameof(TeleportEntity))]
        private static void TeleportEntity(Entity<Sim> entity, Vector2 teleportDestination, bool clearAbilityQueue, IEventBroadcaster eventBroadcaster)
        {
            // Position changes first; the ability queue is cleared afterwards, and only when
            // requested.
            entity.TeleportPosition(teleportDestination, eventBroadcaster);

            // Clears the queue if so desired.
            if (clearAbilityQueue)
            {
                var abilityManager = entity.Get<AbilityManager>();
                // An entity without an AbilityManager is still teleported, with nothing to clear.
                abilityManager?.ClearQueue();
            }
        }

        [CarbonProcess(CustomName =nameof(TeleportEntityToTargetAction)+nameof(FindEntitiesToTeleport))]
        private static void FindEntitiesToTeleport(Entity<Sim> sourceEntity,
            TargetFinderAttributesBase companionFinder,
            Vector2 searchPosition, Collection<Target<Sim>> scratchpad)
        {
            // Get is attempted only when the entity's EncompassingEntity flag is set; otherwise
            // the result is null.
            var encompassingEntity = sourceEntity.EncompassingEntity ? sourceEntity.Get<EncompassingEntity>() : null;

            if (encompassingEntity != null)
            {
                var calculatedPosition = searchPosition;
                // When the source itself encompasses others, the group is whatever it holds at the
                // search position, and the companion finder is not used.
                encompassingEntity.GetEncompassedEntities(calculatedPosition, ref scratchpad);
            }
            else
            {
                // The scratchpad is emptied before the finder fills it, so leftovers from an
                // earlier use cannot leak into the group.
                scratchpad.Clear();

                // We limit this to be a rect check around the teleport radius.
                var radius = sourceEntity.CurrentRange;
                // The source is passed in both entity roles, and its CurrentRange is the search
                // radius.
                EntitySearchUtility.FindTargetsAtPosition(companionFinder, searchPosition, sourceEntity, sourceEntity, scratchpad, radius);

                // Move the targets to search only their own bodies.
                for (var index = scratchpad.Count - 1; index >= 0; index--)
                {
                    // The walk runs backwards. Suppose [A, B, C] and B encompasses others, which
                    // the call below appends after removing B, as the comment there says. At index
                    // 1, B swaps with C to give [A, C, B], then becomes [A, C, D, E]. The index++
                    // cancels the loop's decrement, so C at index 1 is tested next, then A.
                    var entity = scratchpad[index].Entity;

                    encompassingEntity = entity.EncompassingEntity ? entity.Get<EncompassingEntity>() : null;
                    if (encompassingEntity == null)
                    {
                        // Targets that encompass nothing stay where they are.
                        continue;
                    }

                    // Move the current target to the end.
                    (scratchpad[index], scratchpad[scratchpad.Count - 1]) = (scratchpad[scratchpad.Count - 1], scratchpad[index]);

                    // Remove the encompassing entity, adding any entities within it, at the end of the collection.
                    encompassingEntity.GetEncompassedEntities(entity.Position, ref scratchpad);

                    // Revert back to testing the new target from this index.
                    index++;
                }
            }
        }
    }
}
