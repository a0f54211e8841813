/*
 * Removes the principal by one of three termination methods, after also queuing a despawn action
 * for it. OnExecute adds a DespawnActionProvider action aimed at the principal group to the
 * broadcaster and then runs Execute. Execute resolves the principal's race, with a failsafe
 * fallback, and switches on the removal method. Death spawns a new entity at the owner location
 * and sets its destruction type, Removal defers destruction until no references remain, and
 * Deletion destroys the entity through the factory at once.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Constants;
using Carbon.Simulation.Data;

#endregion Using Directives

namespace Carbon.Simulation
{
    /// <summary>
    /// Action that removes an entity from a scene either by removing it
    /// or changing it to the 'Dead' state.
    /// </summary>
    public sealed class RemoveEntityAction : PrincipalActionBase<RemoveEntityActionProvider>
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override ActionResult OnExecute(
            Entity<Sim> principal,
            ref ActionContext context,
            ActionDependencies dependencies,
            ActionThread thread)
        {
            var principalEntity = principal;
            var despawnMethod = ActionProvider.RemovalMethod;
            // The same removal method is passed for both provider arguments. The despawn action is
            // only queued here, while Execute acts immediately.
            dependencies.EventBroadcaster.AddAction(new DespawnActionProvider(despawnMethod, despawnMethod),
                principalEntity.ID, principalEntity.IsCachedIDValid, targetGroup: TargetGroup.Principal);

            return Execute(principal, despawnMethod, EntityProcess);
        }

        /// <summary>
        /// Executes the specified principal.
        /// </summary>
        /// <param name="principal">Entity to be removed/killed.</param>
        /// <param name="removeMethod">Method of removal.</param>
        /// <param name="entityProcess">Simulation's entity process.</param>
        /// <returns>ActionResult.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static ActionResult Execute(Entity<Sim> principal, DespawnMethod removeMethod, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var stanceData = principal.Data.Get<StanceData>();
            var raceFilter = stanceData.Race.WeakResolve();

            var raceFilterToken = new CachedRace(raceFilter);
            // Either an unresolved race or a null cached token switches to
            // SimConstants.FailsafeSceneRace. The Debug.Print call itself is compiled only in
            // DEBUG builds.
            if (raceFilter == Race.Null || raceFilterToken == CachedRace.Null)
            {
                Debug.Print($"Race of {stanceData.RaceConfiguration.RawValue} not found in RaceLookupTable. Defaulting to....");
                raceFilterToken = new CachedRace(SimConstants.FailsafeSceneRace);
            }

            // The payload is built for every method, but only the Death case uses it.
            var creationPayload = SimEntityCreationPayload.SpawnPayload(raceFilterToken);

            switch (removeMethod.TerminationMethodOption)
            {
                case TerminationMethodOption.Death:
                    creationPayload.ModeLocation = SpawnLocation.Owner;
                    var newEntity = entityProcess.CreateNewEntity(creationPayload, true);
                    // The destruction type is set on the newly created entity, not on the
                    // principal.
                    newEntity.Data.Get<RemovalData>().SetDestructionType(1);
                    break;

                case TerminationMethodOption.Removal:
                    entityProcess.DestroyEntityOnceNoReferences(principal);
                    break;

                case TerminationMethodOption.Deletion:
                    entityProcess.Context.EntityFactory.Destroy(principal);
                    break;

                default:
                    // Any other option throws InvalidOperationException.
                    throw new InvalidOperationException($"Could not find TerminationMethodOption for {removeMethod.TerminationMethodOption}");
            }

            return ActionResult.SuccessResult;
        }
    }
}
