using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Identity;
using Carbon.Core.Pipeline;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Recomputes each entity's adjacency set on every pass. It also keeps neighbours consistent
    /// when entities are destroyed or grid connectivity changes.
    /// </summary>
    public sealed class AdjacencyProcessor : SimProcessorBase
    {
        #region private members
        private AnchorGridLayer<Sim> mAnchorGridLayer;
        private HeightGridLayer mHeightGridLayer;
        private GridRect mGridRect;
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        private SimRequirementValidator mRequirementValidator;
        #endregion
        #region private static members
        private static readonly Name sNoOpName = "NoOpName".ToName();
        #endregion
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Only entities registered through the attach event are visited.
            foreach (Entity<Sim> entity in entityProcess.Iterate<AdjacencyComponent>())
            {
                UpdateAdjacency(entity);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;

            entityProcess.Broadcaster.Listen<AdjacencyComponentAttachedEvent<Sim>>(OnAdjacencyComponentAttachedEvent);
            entityProcess.Broadcaster.Listen<EntityLifetimeStageEvent<Sim>>(OnEntityLifetimeStageEvent);
            entityProcess.Broadcaster.Listen<GridConnectivityModifierAddedEvent>(OnGridConnectivityModifierAddedEvent);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.Broadcaster.Ignore<AdjacencyComponentAttachedEvent<Sim>>(OnAdjacencyComponentAttachedEvent);
            entityProcess.Broadcaster.Ignore<EntityLifetimeStageEvent<Sim>>(OnEntityLifetimeStageEvent);
            entityProcess.Broadcaster.Ignore<GridConnectivityModifierAddedEvent>(OnGridConnectivityModifierAddedEvent);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateAdjacency(Entity<Sim> entity)
        {
            var adjacencyComponent = entity.Get<AdjacencyComponent>();

            // Clear the adjacent states in case the adjacencies change.
            adjacencyComponent.AdjacencyEntityHashSet.Clear();
            adjacencyComponent.AdjacencyActionStates.Clear();

            // Adjacent entity.
            var adjacentEntity = ObjectPool<SELRENEXHashSet<Entity<Sim>>>.Reserve();

            // Get adjacencies for all supported entity types.
            mAnchorGridLayer.GetPotentiallyInvalidAdjacentElements(entity, adjacentEntity);

            // The candidate set is pooled and is released before the broadcast below. Candidates
            // may be stale, so each one is filtered in the loop.
            AdjacencyAttributes adjacencyAttributes = adjacencyComponent.Attributes;

            // For all the adjacent entity
            foreach (Entity<Sim> a in adjacentEntity)
            {
                // Give up if the entity is deleted.
                if (entity.Has<IsDeletedFlag>())
                    break;
                // Candidates that are no longer valid are skipped rather than removed.
                if (!a.IsValid)
                {
                    continue;
                }
                // continue to next iteration if same entity.
                if (a.Id == entity.Id)
                {
                    continue;
                }

                // Only neighbours already merged into the grid can become adjacent.
                if (!a.Has<IsGridMergedFlag>())
                {
                    continue;
                }

                // Starts as true and is only ever and-ed with check results. The rule loop stops
                // at the first rule that leaves it true.
                bool valid = true;

                // Evaluate requirements
                foreach (AnchorGridAdjacencyAttributes ag in adjacencyAttributes.AnchorGridAdjacencies)
                {
                    // Validate Owner Requirement            
                    bool ownerValid = ValidateRequirements(a, ag.OwnerReq);
                    // Validate Target Requirement
                    bool targetValid = ValidateRequirements(a, ag.TargetReq);
                    // Invalid anyway if both owner and target is invalid
                    valid &= ownerValid && targetValid;

                    ActionStateContainer actionState = ag.GetActionState(entity, a);
                    
                    // Evaluate required actions.
                    actionState.EvaluateValidity(entity, a);
                    valid &= actionState.Validity;

                    // Diplomacy is checked only when the rule requires a state other than
                    // Opposing. A mismatch moves on to the next rule.
                    if (ag.ValidDiplomacy != DiplomacyState.Opposing)
                    {
                        if (!ValidateDiplomacy(entity, a, ag.ValidDiplomacy))
                            continue;
                    }

                    // Check for height adjacency.
                    foreach (HeightGridAdjacencyAttributes hgridAdj in ag.HeightGridAdjacency)
                    {
                        valid &= mHeightGridLayer.IsPassable(entity, a, hgridAdj.InvalidHeightDifference);
                    }
                    if (valid)
                    {
                        break;
                    }
                }
                // Action states are cleared above but are not refilled in this method.
                if (valid)
                {
                    adjacencyComponent.AdjacencyEntityHashSet.Add(a);
                    
                    // The entity loses LodBasedFlag once any accepted neighbour lacks UsesLodFlag.
                    // The flag is never added back here.
                    if (entity.Has<LodBasedFlag>() && !a.Has<UsesLodFlag>())
                    {
                        entity.Remove<LodBasedFlag>();
                    }
                }
            }
            ObjectPool<SELRENEXHashSet<Entity<Sim>>>.Release(adjacentEntity);

            mEntityProcess.Broadcaster.Broadcast(AdjacencyUpdatedEvent.GetEvent(entity));
        }
        /// <summary>
        /// A null requirement counts as a failure, while a null validation result counts as a pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateRequirements(Entity<Sim> to, RequirementBase requirement)
        {
            if (requirement == null)
            {
                return false;
            }

            ValidationResultBase validationResult = mRequirementValidator.Validate(requirement, to);
            
            return validationResult == null || validationResult.Valid;
        }
        /// <summary>
        /// Fails when from has no CommanderComponent. The to entity is read without a check, so it
        /// must have a CommanderComponent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateDiplomacy(Entity<Sim> from, Entity<Sim> to, DiplomacyState diplomacyToValidate)
        {
            if (!from.Has<CommanderComponent>())
            {
                return false;
            }
            var tactics = from.As<EntityWithEnumDiplomacyComponent>().Get<CommanderComponent>().TacticsSystem;
            DiplomacyState diplomacyState = tactics.GetDiplomacyState(to.Get<CommanderComponent>().Id);

            if (diplomacyState != diplomacyToValidate)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Updates only the neighbour's side; the removed entity's own sets are left as they are.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveAdjacentEntity(Entity<Sim> adjacentEntity, Entity<Sim> entityToRemove)
        {
            if (adjacentEntity.Has<AdjacencyComponent>())
            {
                var adjacentEntityAdjacencyComponent = adjacentEntity.Get<AdjacencyComponent>();
                adjacentEntityAdjacencyComponent.AdjacencyEntityHashSet.Remove(entityToRemove);
                adjacentEntityAdjacencyComponent.AdjacencyActionStates.Remove(entityToRemove);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnAdjacencyComponentAttachedEvent(AdjacencyComponentAttachedEvent<Sim> ev)
        {
            // Returns no-ops as we don't need anything from this
            mEntityProcess.Attach<AdjacencyComponent>(ObjectPool<List<Noop>>.Reserve(), ev.AdjacencyOwner.EntityIndex);
        }
        /// <summary>
        /// Widens the modifier's footprint by a radius on each side: index 0 is left, 1 is top, 2
        /// is right and 3 is bottom. For example, Left 10 with radius[0] 2 gives 8.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnGridConnectivityModifierAddedEvent(GridConnectivityModifierAddedEvent ev)
        {
            ConnectivityModifierComponent gridConnectivityModifierComponent = ev.EntityModifier.Get<ConnectivityModifierComponent>();
            ConnectivityModifierAttributes gridConnectivityModifierAttributes = gridConnectivityModifierComponent.Attributes;
            Array<int> gridRadius = gridConnectivityModifierAttributes.ConnectivityModifierRadius;
            FootprintComponent.FootprintData footprintData = ev.EntityModifier.Get<FootprintComponent>().Data;

            // Set grid rect
            mGridRect.SetFrom(footprintData.MapLocation.Bottom - gridRadius[3],
                            footprintData.MapLocation.Left - gridRadius[0],
                            footprintData.MapLocation.Top + gridRadius[1],
                            footprintData.MapLocation.Right + gridRadius[2]);

            // Clamp the grid rect between max range and min range.
            mGridRect.Clamp(0, mAnchorGridLayer.Width, 0, mAnchorGridLayer.Height);

            var entitiesInRadius = ObjectPool<HashSet<Target<Sim>>>.Reserve();
            entitiesInRadius.Clear();
            mAnchorGridLayer.IterateRect(mGridRect, entitiesInRadius);

            // Clear adjacencies and action states of previously connected entities.
            foreach(var targetEntity in entitiesInRadius)
            {
                Entity<Sim> entity = targetEntity.EntityId;

                // Sets are only cleared here; the next DoProcess pass refills them.
                if (entity.Has<IsPlacedFlag>() &&
                    entity.Get<BlueprintImplementationComponent<Sim>>().Blueprint.TryGetAttributesElementByClassSuid<AdjacencyAttributes>(AdjacencyAttributes.ClassSuid) != null &&
                    (entity.Has<IsDeletedFlag>() == false))
                {
                    var adjacencyComponent = entity.Get<AdjacencyComponent>();
                    adjacencyComponent.AdjacencyEntityHashSet.Clear();
                    adjacencyComponent.AdjacencyActionStates.Clear();
                }
            }

            ObjectPool<HashSet<Target<Sim>>>.Release(entitiesInRadius);

            ev.EntityModifier.Broadcaster.Broadcast(AdjacencyModifierUpdatedEvent.GetEvent(ev.EntityModifier));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnEntityLifetimeStageEvent(EntityLifetimeStageEvent<Sim> ev)
        {
            // On destruction, the entity is removed from each neighbour's sets so that they do not
            // hold a dead entity until the next pass.
            if (ev.EntityLifetimeStage == EntityLifetimeStage.Destroyed)
            {
                if (ev.TargetEntity.Has<AdjacencyComponent>())
                {
                    // Check entities adjacent to me
                    var adjComp = ev.TargetEntity.Get<AdjacencyComponent>();
                    foreach (var adj in adjComp.AdjacencyEntityHashSet)
                    {
                        // Tell them they aren't adjacent anymore
                        RemoveAdjacentEntity(adj, ev.TargetEntity);
                    }
                }
            }
        }
    } // End of AdjacencyProcessor class
} // End of Carbon.Simulation namespace
