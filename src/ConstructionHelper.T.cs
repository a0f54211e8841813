using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The construction queue helpers of this version, over the builder's ConstructorComponent
    /// (EntityToConstructQueue and ConstructionIDToQueuedEntity hold the same queued sites, keyed
    /// by GlobalId). ConstructionHelper.cs is the other version's helper and stays out of the build.
    /// </summary>
    public static class ConstructionHelper
    {
        /// <summary>
        /// Creates the construction site of the blueprint at the target in the ghost stage
        /// (Instantiation), owned by the constructor's commander, and queues it on the constructor.
        /// On success the state holds the constructor, the process and the site's ID, which marks it
        /// initialized. Fails for a constructor without a ConstructorComponent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryEnqueueConstruction(IConstructionState state, Entity<Sim> constructor, Target<Sim> target,
            EntityBlueprint blueprint, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            if (blueprint == null || !constructor.TryGetComponent(out ConstructorComponent constructorComponent))
            {
                return false;
            }

            Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(constructor);
            Entity<Sim> site = entityProcess.MakeAndInitializeEntity(new EntityMakerPayload<SimCreationPayload>
            {
                Label = blueprint.Name,
                Blueprint = blueprint,
                LifetimeStage = EntityLifetimeStage.Instantiation,
                CreationPayload = new SimCreationPayload
                {
                    CommanderEntity = commander,
                    ParentEntity = commander,
                    HasPosition = true,
                    Position = target.TargetPosition,
                },
            });

            constructorComponent.EntityToConstructQueue.Add(site);
            constructorComponent.ConstructionIDToQueuedEntity[site.GlobalId] = site;

            state.Constructor = constructor;
            state.EntityProcess = entityProcess;
            state.ConstructionID = site.GlobalId;
            return true;
        }

        /// <summary>
        /// Whether the state's construction is still queued or under way on its constructor; false
        /// once it has completed or been cancelled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsStateActive(IConstructionState state)
        {
            if (!state.IsInitialized || !state.Constructor.TryGetComponent(out ConstructorComponent constructorComponent))
            {
                return false;
            }

            Entity<Sim> current = constructorComponent.CurrentEntityToConstruct;
            return constructorComponent.ConstructionIDToQueuedEntity.ContainsKey(state.ConstructionID)
                || (current != null && current != Entity<Sim>.None && current.GlobalId == state.ConstructionID);
        }

        /// <summary>
        /// Takes the state's construction site off its constructor's queue and despawns it; a
        /// construction already under way is left to run. Returns whether a queued site was removed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryCancelConstructionForState(IConstructionState state)
        {
            if (!state.IsInitialized || !state.Constructor.TryGetComponent(out ConstructorComponent constructorComponent)
                || !constructorComponent.ConstructionIDToQueuedEntity.TryGetValue(state.ConstructionID, out Entity<Sim> site))
            {
                return false;
            }

            constructorComponent.ConstructionIDToQueuedEntity.Remove(state.ConstructionID);
            constructorComponent.EntityToConstructQueue.Remove(site);
            state.EntityProcess?.DespawnEntity(site);
            return true;
        }
    }
}
