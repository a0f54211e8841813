/*
 * Recomputes, once per process tick, which grid entities sit next to each entity that owns an
 * AdjacencyComponent. Owners are learned from attach events and forgotten on Shutdown-stage or
 * despawn events. Each tick first gathers every entity whose GridConnectivityModifier is applied.
 * Then, for each owner, it tests those candidates for footprint overlap, the rule's requirement
 * and an optional diplomacy, and runs the rule's action for any candidate that was not in the
 * owner's set on the previous tick. The map bounds and the requirement validator arrive through
 * IUse bindings and may be absent.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Map;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class AdjacencyProcessor : SimProcessorBase, IUse<RTSGameMap>, IUse<RequirementValidator<Sim>>
    {
        #region private members
        /// <summary>
        /// Null until the map is bound and again after it is unbound; while null, every owner ends
        /// up with an empty neighbour set.
        /// </summary>
        private GridRect mGridRect;
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        private RequirementValidator<Sim> mRequirementValidator;
        /// <summary>
        /// Owners registered by attach events, kept free of duplicates by the Contains check in the
        /// attach handler.
        /// </summary>
        private readonly Collection<Entity<Sim>> mAdjacencyOwners = new Collection<Entity<Sim>>();
        /// <summary>
        /// Rebuilt at the start of each DoProcess and read by every UpdateAdjacency call in that
        /// tick.
        /// </summary>
        private readonly Collection<Entity<Sim>> mGridModifierEntities = new Collection<Entity<Sim>>();
        /// <summary>
        /// Scratch copy of one owner's neighbour set from the previous tick, used to tell newly
        /// added neighbours apart.
        /// </summary>
        private readonly SELRENEXHashSet<Entity<Sim>> mPreviouslyAdjacent = new SELRENEXHashSet<Entity<Sim>>();
        #endregion
        #region private static members
        private static readonly Name sNoOpName = "NoOpName";
        #endregion
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // The candidates are the entities whose grid modifiers stand on the map.
            mGridModifierEntities.Clear();
            foreach (Entity<Sim> entity in entityProcess.EntitySystem.Query().HasAll<GridConnectivityModifier>())
            {
                if (entity.GetComponent<GridConnectivityModifier>().IsApplied)
                {
                    mGridModifierEntities.Add(entity);
                }
            }

            // The candidates must be gathered before this loop runs. An owner that was destroyed
            // or lost its component is skipped, but it stays in the list until a removal event
            // arrives.
            for (int i = 0; i < mAdjacencyOwners.Count; ++i)
            {
                if (mAdjacencyOwners[i].IsValid && mAdjacencyOwners[i].Has<AdjacencyComponent>())
                {
                    UpdateAdjacency(mAdjacencyOwners[i]);
                }
            }
        }
        /// <summary>
        /// Keeps the process for posting actions and subscribes the three handlers that maintain
        /// the owner list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;

            entityProcess.AddHandler<AdjacencyComponentAttachedEvent<Sim>>(OnAdjacencyComponentAttachedEvent);
            entityProcess.AddHandler<EntityLifetimeStageEvent<Sim>>(OnEntityLifetimeStageEvent);
            entityProcess.AddHandler<TriggerEntityDespawnEvent>(OnTriggerEntityDespawnEvent);
        }
        /// <summary>
        /// Unsubscribes the same three handlers and empties the owner and candidate lists.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<AdjacencyComponentAttachedEvent<Sim>>(OnAdjacencyComponentAttachedEvent);
            entityProcess.RemoveHandler<EntityLifetimeStageEvent<Sim>>(OnEntityLifetimeStageEvent);
            entityProcess.RemoveHandler<TriggerEntityDespawnEvent>(OnTriggerEntityDespawnEvent);
            mAdjacencyOwners.Clear();
            mGridModifierEntities.Clear();
        }
        /// <summary>
        /// Two entities are adjacent when the footprint of one touches the cells around the
        /// other's; the neighbour must pass the adjacency's requirement and, when one is asked for,
        /// stand in that diplomacy. A neighbour that becomes adjacent runs the adjacency's action.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateAdjacency(Entity<Sim> entity)
        {
            var adjacencyComponent = entity.Get<AdjacencyComponent>();

            // The old set is copied before it is cleared, because the set is refilled below and
            // could no longer be compared against.
            mPreviouslyAdjacent.Clear();
            foreach (Entity<Sim> previous in adjacencyComponent.AdjacencyEntityHashSet)
            {
                mPreviouslyAdjacent.Add(previous);
            }

            // Clear the adjacent states in case the adjacencies change.
            adjacencyComponent.AdjacencyEntityHashSet.Clear();
            adjacencyComponent.AdjacencyActionStates.Clear();

            // An entity whose own footprint is not on the map has no neighbours.
            if (!entity.TryGetComponent(out GridConnectivityModifier modifier) || !modifier.IsApplied || mGridRect == null)
            {
                return;
            }

            // A square grid whose side is the larger map dimension; for example, 128 columns by 96
            // rows gives a side of 128.
            var worldGrid = new Grid2(System.Math.Max(mGridRect.Columns, mGridRect.Rows));
            SubGrid2 surroundings = modifier.Connectivity.GetOccupiedRegionAndSurroundingsSubgrid(worldGrid);

            AdjacencyAttributes adjacencyAttributes = adjacencyComponent.Attributes;

            // For all the adjacent entity
            foreach (Entity<Sim> a in mGridModifierEntities)
            {
                // continue to next iteration if same entity.
                if (a.Id == entity.Id)
                {
                    continue;
                }

                // Only neighbours whose footprint reaches into the surroundings can be adjacent.
                if (!Touches(surroundings, a.GetComponent<GridConnectivityModifier>().Connectivity.GetOccupiedRegionSubgrid()))
                {
                    continue;
                }

                // Starts as true and is only ever and-ed with check results.
                bool valid = true;

                // Validate Target Requirement
                valid &= ValidateRequirements(a, adjacencyAttributes.Requirements?.Resolved);

                // Diplomacy is checked only when the adjacency names one.
                if (adjacencyAttributes.DiplomacyToValidate != DiplomacyState.None)
                {
                    // The result is and-ed in, so a failed requirement check above cannot be
                    // undone here.
                    valid &= ValidateDiplomacy(entity, a, adjacencyAttributes.DiplomacyToValidate);
                }

                if (valid)
                {
                    adjacencyComponent.AdjacencyEntityHashSet.Add(a);

                    // Only a neighbour absent on the last tick runs the action. A neighbour that
                    // stays adjacent across ticks fires it once, and one that leaves and comes
                    // back fires it again.
                    if (!mPreviouslyAdjacent.Contains(a))
                    {
                        // The owner is the acting entity and the accessory is derived from the
                        // neighbour; a null action is passed on when the rule names none.
                        ActionHelper.TryExecuteAction(entity, ActionHelper.GetAccessoryBasedOnEntity(a), adjacencyAttributes.ActionOnAdjacencyAdded?.Resolved, mEntityProcess);
                    }
                }
            }
        }
        /// <summary>
        /// Inclusive bounding-box overlap of two subgrids; an empty subgrid never touches. Example:
        /// surroundings (2,2)-(5,5) against an occupied (5,3)-(7,4) give 5&lt;=5, 7&gt;=2, 3&lt;=5
        /// and 4&gt;=2, so the result is true; an occupied (6,3)-(7,4) fails at 6&lt;=5.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool Touches(SubGrid2 surroundings, SubGrid2 occupied)
        {
            return !surroundings.IsEmpty && !occupied.IsEmpty
                && occupied.Min.X <= surroundings.Max.X && occupied.Max.X >= surroundings.Min.X
                && occupied.Min.Y <= surroundings.Max.Y && occupied.Max.Y >= surroundings.Min.Y;
        }
        /// <summary>
        /// A missing requirement lets every neighbour through.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateRequirements(Entity<Sim> to, RequirementBase requirement)
        {
            // With no validator bound, the requirement is not evaluated at all.
            if (requirement == null || mRequirementValidator == null)
            {
                return true;
            }

            // The requirement is evaluated in the context of the neighbour, not of the owner.
            return RequirementHelper<Sim>.CheckRequirements(mRequirementValidator, new RequirementContext<Sim>(to), requirement);
        }
        /// <summary>
        /// The relation of the entity's commander to the neighbour's must include the diplomacy
        /// asked for; an entity without a commander has none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateDiplomacy(Entity<Sim> from, Entity<Sim> to, DiplomacyState diplomacyToValidate)
        {
            DiplomacyState diplomacyState = CommanderRelationHelper.GetDiplomacyState(from, to);

            // Bitwise test: any shared flag bit passes, so a combined flag value accepts any one
            // of its states.
            if ((diplomacyState & diplomacyToValidate) == 0)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Only a neighbour that itself owns an AdjacencyComponent holds a set to trim; other
        /// neighbours are left as they are.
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
            // A repeated attach event for the same entity does not add it a second time.
            if (!mAdjacencyOwners.Contains(ev.AttachedToEntity))
            {
                mAdjacencyOwners.Add(ev.AttachedToEntity);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnEntityLifetimeStageEvent(EntityLifetimeStageEvent<Sim> ev)
        {
            // Other lifetime stages are ignored; only Shutdown counts as a removal.
            if (ev.NewStage == EntityLifetimeStage.Shutdown)
            {
                OnEntityRemoved(ev.UpdatedEntity);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTriggerEntityDespawnEvent(TriggerEntityDespawnEvent ev)
        {
            // Despawn requests take the same removal path as the Shutdown stage.
            OnEntityRemoved(ev.EntityToDespawn);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnEntityRemoved(Entity<Sim> removedEntity)
        {
            // An entity without the component was never an owner, so there is nothing to undo.
            if (removedEntity.Has<AdjacencyComponent>())
            {
                // Check entities adjacent to me
                var adjComp = removedEntity.Get<AdjacencyComponent>();
                foreach (var adj in adjComp.AdjacencyEntityHashSet)
                {
                    // Tell them they aren't adjacent anymore
                    RemoveAdjacentEntity(adj, removedEntity);
                }
                // This stops further updates for the owner; its own neighbour set is not cleared
                // here.
                mAdjacencyOwners.Remove(removedEntity);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Bind(RTSGameMap service) => mGridRect = service.GridRect;
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Unbind(RTSGameMap service) => mGridRect = null;
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RequirementValidator<Sim>>.Bind(RequirementValidator<Sim> service) => mRequirementValidator = service;
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RequirementValidator<Sim>>.Unbind(RequirementValidator<Sim> service) => mRequirementValidator = null;
    } // End of AdjacencyProcessor class
} // End of Carbon.Simulation namespace
