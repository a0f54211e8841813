/*
 * Declares a projectile-creation action that keeps a per-run State container. The OnNewState hook
 * is empty. OnExecute returns ActionResult.Succeeded, as does the static Execute, which takes the
 * caster, commander, target, blueprint, targeting attributes, a complete-on-death flag, the entity
 * process, map, profiler, random generator and State. The State checksum is constant.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;
using Carbon.Core.Special;

namespace Carbon.Simulation
{
    /// <summary>
    /// Creates a projectile using a blueprint
    /// </summary>
    public sealed class CreateProjectileAction : AccessoryActionBase<CreateProjectileAction.State, CreateProjectileActionProvider>
    {
        /// <summary>
        /// Runs when a new State is handed to the action; the body is empty, so a fresh State
        /// carries no setup.
        /// </summary>
        [CarbonProcess(CustomName =nameof(CreateProjectileAction))]
        protected sealed override void OnNewState(State state)
        {
        }

        [CarbonProcess(CustomName =nameof(CreateProjectileAction))]
        protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, 
                                                    ActionDependencies dependencies, ActionThread thread)
        {
            return ActionResult.Succeeded;
        }

        /// <summary>
        /// Returns Succeeded for every argument set, including completeWhenProjectileDies and a
        /// null blueprint, so callers always see success.
        /// </summary>
        [CarbonProcess(CustomName = nameof(CreateProjectileAction))]
        public static ActionResult Execute(Entity<Sim> casterEntity, Entity<Sim> executingCommander, Target<Sim> target, EntityBlueprint projectileBlueprint, 
                                            TargetingAttributes projectileTargetingAttributes, bool completeWhenProjectileDies,
                                            EntityProcess<Sim, SimCreationPayload> entityProcess, RTSGameMap rtsGameMap,
                                            ScopeBasedProfiler<SimProfilerCategory> profiler, Random randomGenerator, State actionState)
        {
            return ActionResult.Succeeded;
        }

        #region state

        public class State : ActionStateContainer
        {
            [CarbonProcess(CustomName =nameof(State) + nameof(GetChecksum), GenerateDataExtension = true)]
            public override int GetChecksum()
            {
                // Every State reports 0, so comparing checksums cannot tell two State instances
                // apart.
                return 0;
            }
        }

        #endregion
    }
}
