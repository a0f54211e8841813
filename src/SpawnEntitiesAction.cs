/*
 * Spawns a set of entities around a position taken from the action context. Depending on the
 * lifetime setting, it keeps the action running until they are all dead. OnExecute resolves the
 * spawn position and facing. Execute then places each payload by its placement offset, optionally
 * moves it to the nearest unblocked pathfinding cell, fills in height, orientation and commander,
 * creates it, and records it in State. Later executions of a bound action poll the recorded
 * entities. Thread termination and Undo both use TryUndoSpawn, which removes bound spawns that are
 * still alive through the broadcaster stored once spawning finished.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Carbon.Simulation.Data;
using EntityType = Carbon.Core.Entities.Entity<Carbon.Simulation.Sim>;
using SimTarget = Carbon.Simulation.Target<Carbon.Simulation.Sim>;

namespace Carbon.Simulation
{
    /// <summary>
    /// Controls the spawning entities around a given position in the game map
    /// </summary>
    public sealed class SpawnEntitiesAction : AccessoryActionBase<SpawnEntitiesAction.State, SpawnEntitiesActionProvider>, IUndoAction
    {
        #region Local containers

        /// <summary>
        /// State container for the instance of the spawn entities action
        /// </summary>
        public class State : ActionStateContainer
        {
            #region Constants

            /// <summary>
            /// This is the initial list capacity used by the parameterless constructor.
            /// </summary>
            private const int kSpawnedEntitiesEstimate = 50;

            #endregion
            
            /// <summary>
            /// Reference to a collection of spawned entities
            /// </summary>
            public readonly Collection<Entity<Sim>> SpawnedEntities;

            /// <summary>
            /// States the the spawning of entities has already been done
            /// </summary>
            public bool EntitiesHaveSpawned;

            /// <summary>
            /// Broadcaster responsible for making and terminating spawns
            /// </summary>
            public IEventBroadcaster EventBroadcaster;

            #region Constructors

            [System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
            public State()
            : this(kSpawnedEntitiesEstimate)
            {

            }

            public State(int spawnedEntitiesCapacity)
            {
                // The list is readonly and kept for the life of the container; release empties it
                // rather than replacing it.
                SpawnedEntities = new Collection<Entity<Sim>>(spawnedEntitiesCapacity);
            }

            #endregion

            /// <inheritdoc cref="ActionStateContainer.GetChecksum()"/>
            public override int GetChecksum()
            {
                // Folds the spawned flag and every recorded entity into one value; the broadcaster
                // is not part of the checksum.
                var checksum = EntitiesHaveSpawned.GetHashCode();

                foreach (var spawnedEntity in SpawnedEntities)
                {
                    checksum = Core.Checksum.Combine(checksum, spawnedEntity.GetHashCode());
                }

                return checksum;
            }
        }

        #endregion 

        #region AccessoryActionBase<SpawnEntitiesActionProvider> implementation

        /// <inheritdoc cref="ActionBase.OnNewState(ActionStateContainer)"/>
        protected sealed override void OnNewState(State state)
        {
            // Only the flag is reset on creation; the entity list is emptied on release instead.
            state.EntitiesHaveSpawned   = false;
        }

        /// <inheritdoc cref="ActionBase.OnReleaseStateContainer(ActionStateContainer)"/>
        protected sealed override void OnReleaseStateContainer(State state)
        {
            // A null broadcaster tells TryUndoSpawn that nothing was spawned. Clearing the list
            // drops the entities recorded during the previous use.
            state.EventBroadcaster = null;
            state.SpawnedEntities.Clear();
        }

        #endregion

        public SpawnEntitiesAction(SpawnEntitiesActionProvider actionProvider) 
        : base(actionProvider, false)
        {
        }

        /// <summary>
        /// A null broadcaster means Execute never finished a spawn, so there is nothing to remove.
        /// ImmediateDestroy destroys the bound spawns at once.
        /// </summary>
        private static void TryUndoSpawn(State state, SpawnedEntitiesLifetime spawnedLifetimeBehaviour, DespawnMethod despawnMethod)
        {
            // Ignore if this was never spawned
            if (state.EventBroadcaster == null)
            {
                return;
            }

            // For lifetimes other than BoundWithAction the spawns stay in the world, and only the
            // broadcaster is cleared below.
            if (spawnedLifetimeBehaviour == SpawnedEntitiesLifetime.BoundWithAction)
            {
                // Terminate all spawns if they are not dead
                var entities = state.SpawnedEntities;

                for (int i = 0, count = entities.Count; i < count; ++i)
                {
                    var entity = entities[i];

                    // Removal is requested only for spawns that are still alive; dead ones are
                    // skipped.
                    if (!EntityLifetimeHelper.IsEntityDead(entity))
                    {
                        // Request to remove all spawned entities
                        RemoveEntityAction.Execute(entity, despawnMethod, state.EventBroadcaster);
                    }
                }
            }

            // Clearing the broadcaster makes any later call return early. For example, thread
            // termination after Undo finds nothing left to remove.
            state.EventBroadcaster = null;
        }

        #region ActionBase implementation

        /// <inheritdoc cref="ActionBase.ThreadTerminated(ActionStateContainer)"/>
        protected sealed override void OnThreadTerminated(State state)
        {
            // Terminating the thread removes bound spawns in the same way Undo does, using the
            // provider's remove method.
            TryUndoSpawn(state, mActionProvider.SpawnedLifetimeBehaviour, mActionProvider.BoundEntitiesRemoveMethod);
        }

        #endregion

        #region Execute(2) Implementation

        protected sealed override ActionResult OnExecute(State state, EntityType principal, SimTarget accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // Retrieve the position to spawn based on the provided accessory data in context
            if (!ActionTargetSelectionHelper.TryGetPositionBasedOnActionPositionSelection(mActionProvider.SpawnPosition, context, principal, out var position))
            {
                // A failure here happens before anything is spawned or recorded, so termination
                // and Undo have nothing to remove.
                return ActionResult.Failure;
            }

            // Create a target at this spawn position
            var spawnTarget = SimTarget.Create(position);

            // Get spawn facing orientation from context
            var hasOrientation = TryGetSpawnRotation(principal, position, thread.ActionTriggerContext, out var orientation);
            
            // Execute spawned command
            return Execute(principal, spawnTarget, mActionProvider.SpawnPayloads, mActionProvider.SpawnPlacements, mActionProvider.SpawnedLifetimeBehaviour, dependencies.EntityProcess, dependencies.GameMap, state, hasOrientation, orientation, mActionProvider.FindOpenPath);
        }

        /// <summary>
        /// Called once to spawn; a bound action that reported Executing is called again to poll.
        /// EntitiesHaveSpawned tells the two cases apart.
        /// </summary>
        public static ActionResult Execute(EntityType principal, SimTarget spawnTarget, EntityMakerPayload<SimCreationPayload>[] entitiesToSpawn, SpawnPlacement[] entityPlacement, SpawnedEntitiesLifetime spawnedLifetimeBehaviour, EntityProcess<Sim, SimCreationPayload> entityProcess, RTSGameMap gameMap, State state, bool hasSpawnRotation, Orientation2 spawnRotation, bool findOpenPath)
        {
            // In the polling branch nothing is spawned again. The action stays Executing while any
            // recorded spawn is alive and succeeds once all are dead. For example, three spawns
            // with one still alive give Executing.
            if (spawnedLifetimeBehaviour == SpawnedEntitiesLifetime.BoundWithAction && state.EntitiesHaveSpawned)
            {
                // Check all spawned units are dead if bound behaviour
                var entities = state.SpawnedEntities;

                for (int i = 0, count = entities.Count; i < count; ++i)
                {
                    if (!EntityLifetimeHelper.IsEntityDead(entities[i]))
                    {
                        return ActionResult.Executing;
                    }
                }

                return ActionResult.Success;
            }

            // Resolve a valid position
            if (!SimTargetExtensions.TryGetValidTargetPosition2(spawnTarget, out var position))
            {
                // A failure here leaves EntitiesHaveSpawned false and the broadcaster null, so no
                // spawns are recorded.
                return ActionResult.Failure;
            }

            // Loop for each entity to spawn
            var heightGridLayer = gameMap.GetLayer<HeightGridLayer>();
            var gridRect        = gameMap.GridRect;

            // entityPlacement is indexed in step with entitiesToSpawn, so it needs at least as
            // many entries as there are payloads.
            for (int i = 0; i < entitiesToSpawn.Length; ++i)
            {
                var entityToSpawn = entitiesToSpawn[i];

                // Make and add to collection
                var resolvedSpawnPosition = DetermineSpawnPosition(position, spawnRotation, entityPlacement[i]);

                // With findOpenPath, the position moves to the centre of the nearest unblocked
                // cell on the pathfinding layer for this blueprint. The position is kept when its
                // own cell is returned or no cell is found.
                if (findOpenPath)
                {
                    var blueprint = entityToSpawn.Blueprint;
                    var pathfindingDataLayer   = gameMap.GetLayer<PathfindingDataLayer>();
                    var pathfindingGridLayer   = PathfindingSimHelper.GetPathfindingGridLayer(blueprint, pathfindingDataLayer);
                    var baseSpawnID            = gridRect.GetCellID(resolvedSpawnPosition);
                    var positionToSpawnPositionID = pathfindingGridLayer.FindClosestNonBlockedCell(gridRect, baseSpawnID, Real.One);

                    if (positionToSpawnPositionID != baseSpawnID && positionToSpawnPositionID != GridCellID.None)
                    {
                        resolvedSpawnPosition = gridRect.GetCellCenterPosition(positionToSpawnPositionID);
                    }
                }

                // Height is sampled at the final 2D position, so a snapped spawn gets the terrain
                // height of its new cell.
                entityToSpawn.CreationPayload.Position = new Core.Numerics.Q64.Vector3(resolvedSpawnPosition, heightGridLayer.GetHeight(gridRect, resolvedSpawnPosition));

                // Without an orientation source, the payload's own orientation fields are left as
                // they were.
                if (hasSpawnRotation)
                {
                    entityToSpawn.CreationPayload.HasOrientation     = true;
                    entityToSpawn.CreationPayload.Orientation = GetSpawnOrientation(spawnRotation, entityPlacement[i]);
                }

                // A payload that names no commander takes the principal's commander, which also
                // becomes its parent. A payload that names a commander keeps it.
                var inheritsCommander = entityToSpawn.CreationPayload.CommanderEntity == Core.Entities.Entity<Sim>.None;
                var originalParent    = entityToSpawn.CreationPayload.ParentEntity;

                if (inheritsCommander)
                {
                    var commanderEntity                              = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(principal);
                    entityToSpawn.CreationPayload.CommanderEntity = commanderEntity;
                    entityToSpawn.CreationPayload.ParentEntity    = commanderEntity;
                }

                state.SpawnedEntities.Add(entityProcess.MakeAndInitializeEntity(entityToSpawn));

                // Commander and parent are put back after creation, so the payload again names no
                // commander. A later spawn from it then takes the commander of whichever principal
                // runs it.
                if (inheritsCommander)
                {
                    entityToSpawn.CreationPayload.CommanderEntity = Core.Entities.Entity<Sim>.None;
                    entityToSpawn.CreationPayload.ParentEntity    = originalParent;
                }
            }

            // The broadcaster and flag are set only after every payload has been created;
            // TryUndoSpawn treats the broadcaster as the sign that spawning finished.
            state.EventBroadcaster   = entityProcess;
            state.EntitiesHaveSpawned = true;

            // Every lifetime other than OnlySpawn reports Executing. For BoundWithAction, the next
            // call takes the polling branch instead of spawning again.
            if (spawnedLifetimeBehaviour != SpawnedEntitiesLifetime.OnlySpawn)
            {
                return ActionResult.Executing;
            }

            return ActionResult.Success;
        }

        #endregion

        /// <summary>
        /// World adds the offset as it is, so position (10, 5) with offset (2, -1) gives (12, 4).
        /// Local rotates the offset by the spawn facing first, so the arrangement turns with that
        /// facing.
        /// </summary>
        private static Vector2 DetermineSpawnPosition(Vector2 initialSpawnPosition, Orientation2 relativeSpawnForward, SpawnPlacement placement)
        {
            var offset = new Vector2(placement.Offset.X, placement.Offset.Y);

            switch (placement.CoordinateSpace)
            {
                case SpawnedEntitiesCoordinateSpace.World:
                {
                    return initialSpawnPosition + offset;
                }

                case SpawnedEntitiesCoordinateSpace.Local:
                {
                    return initialSpawnPosition + (relativeSpawnForward * offset);
                }
            }

            // An unrecognised coordinate space returns the world origin, not the spawn position.
            return Vector2.Zero;
        }

        private static Orientation2 GetSpawnOrientation(Orientation2 relativeSpawnForward, SpawnPlacement placement)
        {
            // SpawnedEntityRotation is in degrees and turns the spawn facing's forward vector. For
            // example, 90 gives a quarter turn relative to the facing.
            var radians = placement.SpawnedEntityRotation * Real.DegToRad;
            return Orientation2.FromDirection(Vector2.Rotate(relativeSpawnForward.Forward, radians));
        }

        /// <summary>
        /// Picks the facing in priority order. First, the direction toward a valid secondary target
        /// of a dual-target trigger. Next, an orientation carried by the trigger context, then the
        /// principal's orientation component. Otherwise it uses LocalForward and returns false, so
        /// the caller leaves payload orientation untouched.
        /// </summary>
        private static bool TryGetSpawnRotation(EntityType principal, Vector2 spawnPosition, IActionTriggerContext actionTriggerContext, out Orientation2 spawnRotation)
        {
            // Attempt to retrieve from secondary accessory via dual-target context
            if (actionTriggerContext is IDualTargetActionContext dualContext && dualContext.SecondaryAccessory.TryGetValidTargetPosition2(out var secondaryPosition))
            {
                // Compute a direction vector
                var direction = secondaryPosition - spawnPosition;
                // If no direction can be formed, for example when the secondary target sits on the
                // spawn position, LocalForward is used instead.
                spawnRotation = Orientation2.FromDirectionOrDefault(direction, Orientation2.LocalForward);
                return true;
            }

            // Attempt to retrieve from orientation action context
            if (actionTriggerContext is IOrientationActionContext orientationContext)
            {
                spawnRotation = orientationContext.Orientation;
                return true;
            }

            // Attempt to retrieve from principal entity's orientation component, if possible
            var orientationComponent = principal.GetComponent<Sim, OrientationComponent>(OrientationComponent.ComponentID);

            if (orientationComponent != null)
            {
                spawnRotation = orientationComponent.Orientation2;
                return true;
            }
            
            // Otherwise use a default orientation
            spawnRotation = Orientation2.LocalForward;
            return false;
        }

        #region Undo

        /// <inheritdoc cref="IUndoAction.Undo(ActionStateContainer)"/>
        void IUndoAction.Undo(ActionStateContainer state)
        {
            // Undo shares TryUndoSpawn with thread termination. Whichever runs first removes the
            // bound spawns, and the other finds the broadcaster already cleared.
            TryUndoSpawn(state as State, mActionProvider.SpawnedLifetimeBehaviour, mActionProvider.BoundEntitiesRemoveMethod);
        }


        #endregion
    }
}
