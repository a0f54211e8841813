/*
 * Spawns one projectile from the caster's position toward the accessory target, and can keep the
 * action running until that projectile dies. OnExecute passes the provider's settings and the
 * shared dependencies to the static Execute. Execute records the spawned entity in
 * State.CreatedProjectile. OnNewState resets that field to None, so the first call spawns the
 * projectile. When completeWhenProjectileDies is set, later calls only check whether that
 * projectile has died.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    ///     An action that spawns a projectile.
    /// </summary>
    public sealed class CreateProjectileAction : AccessoryActionBase<CreateProjectileAction.State, CreateProjectileActionProvider>
    {
        #region Overrides of ActionBase<CreateProjectileAction>

        /// <inheritdoc />
        protected sealed override void OnNewState(State state)
        {
            // None is the marker Execute checks to decide whether this state has already spawned
            // its projectile, so a new state must start from it.
            state.CreatedProjectile = Entity<Sim>.None;
        }

        #endregion

        /// <summary>
        ///     Creates a new <see cref="CreateProjectileAction" /> with the provided Action definition.
        /// </summary>
        /// <param name="actionProvider"></param>
        public CreateProjectileAction(CreateProjectileActionProvider actionProvider) : base(actionProvider, false)
        {
        }

        /// <inheritdoc />
        protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // The executing commander comes from the thread, not the provider, so the same
            // provider can spawn projectiles for whichever commander runs it.
            return Execute(principal, thread.ExecutingCommander, accessory, mActionProvider.ProjectileBlueprint, mActionProvider.ProjectileTargetingAttributes, mActionProvider.CompleteWhenProjectileDies, dependencies.EntityProcess, dependencies.GameMap, dependencies.Profiler, dependencies.RandomGenerator, state);
        }

        /// <summary>
        ///		Actual implementation
        /// </summary>
        public static ActionResult Execute(Entity<Sim> casterEntity, Entity<Sim> executingCommander, Target<Sim> target, EntityBlueprint projectileBlueprint,
                                            TargetingAttributes projectileTargetingAttributes, bool completeWhenProjectileDies, EntityProcess<Sim, SimCreationPayload> entityProcess,
                                            RTSGameMap rtsGameMap, ScopeBasedProfiler<SimProfilerCategory> profiler, Random randomGenerator, State actionState)
        {
            // Projectile already created
            if (completeWhenProjectileDies && actionState.CreatedProjectile != Entity<Sim>.None)
            {
                // Reached only on a call after the spawning one with the flag set; no second
                // projectile is created while the first one lives.
                if (EntityLifetimeHelper.IsEntityDead<Sim>(actionState.CreatedProjectile))
                {
                    // The death of the spawned projectile is what completes the action in wait
                    // mode.
                    return ActionResult.Success;
                }

                // Still alive: keep the thread on this action and check again on the next
                // execution.
                return ActionResult.Executing;
            }

            // The spawn point is the caster's current 3D position at the moment of this call.
            Vector3 position = PositionComponent.GetPosition3(casterEntity);
            // The payload carries the caster and the executing commander along with the targeting
            // attributes and the accessory target; no weapon proxy is supplied.
            var projectileCreationPayload = new ProjectileCreationPayload(projectileBlueprint, casterEntity, WeaponProxy.None, position, 
                                                                            executingCommander, projectileTargetingAttributes, target, Real.Zero, false);
            
            // Creation uses the simulation's shared random generator and profiler from the action
            // dependencies.
            Entity<Sim> projectileEntity = ProjectileCreator.CreateProjectileEntity(entityProcess, projectileCreationPayload, randomGenerator, profiler);

            // Stored whether or not the action waits, so the checksum reflects the spawned entity
            // in both modes.
            actionState.CreatedProjectile = projectileEntity;

            // Example: with the flag true this returns Executing, and the next call enters the
            // guard above. With the flag false the action ends at once with Success.
            return completeWhenProjectileDies ? ActionResult.Executing : ActionResult.Success;
        }

        #region Nested type: State

        /// <summary>
        /// The state container for <see cref="CreateProjectileActionProvider"/>
        /// </summary>
        public class State : ActionStateContainer
        {
            /// <summary>
            /// The projectile that was created if <see cref="CreateProjectileActionProvider.CompleteWhenProjectileDies"/> is <see langword="true" />.
            /// </summary>
            public Entity<Sim> CreatedProjectile;

            #region Overrides of ActionStateContainer

            /// <inheritdoc />
            public override int GetChecksum()
            {
                // Only the projectile handle feeds the checksum, so two states agree exactly when
                // they reference the same spawned entity.
                return CreatedProjectile.GetHashCode();
            }

            #endregion
        }

        #endregion
    }
}
