/*
 * Defines a cargo-return action between a principal and an accessory entity, with a sealed State
 * container. Thread termination calls TryStopHarvestCycle, whose body is empty, as are OnNewState
 * and OnReleaseStateContainer. OnExecute returns ActionResult.Succeeded.
 */
using Carbon.Core;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Carbon.Core.Special;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Collections;

namespace Carbon.Simulation
{
    public sealed class ReturnCargoAction : EntityAccessoryActionBase<ReturnCargoAction.State, ReturnCargoActionProvider>
    {
        [CarbonProcess(CustomName =nameof(ReturnCargoAction))]
        protected sealed override void OnNewState(State state)
        {
        }

        /// <summary>
        /// Unlike OnNewState and OnExecute, this hook has no CarbonProcess attribute. It does not
        /// call TryStopHarvestCycle.
        /// </summary>
        protected sealed override void OnReleaseStateContainer(State state)
        {
        }

        /// <summary>
        /// Tries to execute the ReturnCargoAction.
        /// </summary>
        [CarbonProcess(CustomName = nameof(ReturnCargoAction))]
        protected override ActionResult OnExecute(State state, Entity<Sim> principal, Entity<Sim> accessory, 
                                                ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return ActionResult.Succeeded;
        }

        protected override void OnThreadTerminated(State state)
        {
            // Only thread termination reaches TryStopHarvestCycle; releasing the State container
            // does not.
            TryStopHarvestCycle(state);
        }

        private void TryStopHarvestCycle(State state)
        {
        }

        #region state

        public sealed class State : ActionStateContainer
        {
            /// <summary>
            /// Reports true for every State, so any check on it passes.
            /// </summary>
            public bool IsInitialized => true;

            /// <summary>
            /// The custom name is just nameof(GetChecksum), without the State prefix the other
            /// State checksums here use.
            /// </summary>
            [CarbonProcess(CustomName = nameof(GetChecksum), GenerateDataExtension = true)]
            public override int GetChecksum()
            {
                return 0;
            }
        }
        #endregion
    }
}
