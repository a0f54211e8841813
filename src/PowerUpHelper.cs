/*
 * Builds power-up crates on the map. BuildPowerUpEntity makes and initializes an entity from the
 * action's crate blueprint at a position and makes sure it has a position component set there.
 * SpawnCustomPowerUp uses it to place a power-up outside any group, registering a new instance in
 * the manager's CustomInstances list. The active group state also calls BuildPowerUpEntity for its
 * locations.
 */
using Q64 = Carbon.Core.Numerics.Q64;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Globalization.Localization;
using Carbon.Core.Numerics;
using Carbon.Core.Pooling;
using Carbon.Core.Repository;
using Carbon.Core.Services;
using Carbon.Simulation.Analytics;
using Carbon.Simulation.Buff.Components;
using Carbon.Simulation.Buff.Process;
using Carbon.Simulation.Data;
using Carbon.Simulation.Navigation.Data;
using Carbon.Simulation.Navigation.Relative;
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public static class PowerUpHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SpawnCustomPowerUp
        (
            Entity<Sim> powerUpManager,
            EntityProcess<Sim, SimCreationPayload> entityProcess,
            RequirementValidator<Sim> requirementValidator,
            PowerUpGlobalAttributes powerUpGlobalAttributes,
            Q64.Random random,
            PoolManager powerUpPools,
            Vector3 position,
            Orientation2 orientation,
            Entity<Sim> commander,
            PowerUpActionAttributes actionAttributes
        )
        {
            PowerUpManagerComponent powerUpManagerComponent = powerUpManager.GetComponent<PowerUpManagerComponent>();

            // Called before building, so the manager is told even when no crate is made.
            powerUpManagerComponent.WillSpawnEntity();
            Entity<Sim> entity = BuildPowerUpEntity(entityProcess, actionAttributes, position, orientation, commander);
            if (!entity.IsValid)
            {
                // No crate means no instance is made or registered.
                return;
            }

            // The instance is not added to any group's collection; the manager keeps it with the
            // other custom power-ups.
            PowerUpInstance instance = new PowerUpInstance();
            instance.Version.ActionAttributes = actionAttributes;
            instance.Version.PickedUpCount = 0;
            // Named "custom" and not allowed to take the mandatory power-up; Setup also zeroes
            // PickedUpCount.
            instance.Setup(position, orientation, commander, "custom", false);
            instance.Version.PickedUpCount = 0;
            powerUpManagerComponent.CustomInstances.Add(instance);

            // Ties the crate to the instance and clears its state and time in state.
            PowerUpInstance.SetupSpawnedPowerUp(entity, instance, powerUpManagerComponent);
        }

        /// <summary>
        /// The power-up's crate, made from the action's crate blueprint at the position, owned by
        /// the commander when there is one, and standing there on the map.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Entity<Sim> BuildPowerUpEntity(EntityProcess<Sim, SimCreationPayload> entityProcess, PowerUpActionAttributes actionAttributes, Vector3 position, Orientation2 orientation, Entity<Sim> commander)
        {
            EntityBlueprint crate = actionAttributes?.CrateEBP?.Resolved;
            if (crate == null)
            {
                // Returned when the action is null or has no resolvable crate blueprint; callers
                // check IsValid.
                return Entity<Sim>.None;
            }

            // The commander is both owner and parent, and the entity is made at the completed
            // lifetime stage.
            Entity<Sim> entity = entityProcess.MakeAndInitializeEntity(new EntityMakerPayload<SimCreationPayload>
            {
                Label = crate.Name,
                Blueprint = crate,
                LifetimeStage = EntityLifetimeStage.Completed,
                CreationPayload = new SimCreationPayload
                {
                    CommanderEntity = commander,
                    ParentEntity = commander,
                    HasPosition = true,
                    Position = position,
                    HasOrientation = true,
                    Orientation = orientation,
                },
            });

            // Adds a position component if the blueprint gave none, then sets the position in
            // either case.
            PositionComponent positionComponent = entity.GetComponent<PositionComponent>() ?? entity.AddComponent(PositionComponent.Reserve(position));
            positionComponent.Position3 = position;
            return entity;
        }
    }
}
