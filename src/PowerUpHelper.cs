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

            powerUpManagerComponent.WillSpawnEntity();
            Entity<Sim> entity = entityProcess.BuildEntityFromAttributesAsChildOfEntity(powerUpManager, actionAttributes.PowerUpAttributes, new SimCreationPayload { });
            // Apply item to entity
            requirementValidator.AssignTo(entity);
            requirementValidator.ResetStates();

            // The instance comes from the pool and is not added to any group's collection.
            PowerUpInstance instance = powerUpPools.Pool<PowerUpInstance>().Get();
            instance.Version.CurrentPowerUpAction = actionAttributes;
            instance.Version.CurrentPowerUpAttributes = actionAttributes.PowerUpAttributes;
            instance.Version.PickedUpCount = 0;
            // The "custom" location name and false for canSpawnMandatory keep this instance out of
            // mandatory spawning.
            instance.Setup(position, orientation, commander, "custom", false);
            instance.Version.PickedUpCount = 0;

            PowerUpInstance.SetupSpawnedPowerUp(entity, instance, powerUpManagerComponent);
        }
    }
}
