/*
 * Declares a status-effect modification action on the principal, with its own State container and
 * undo through IUndoAction. OnExecute returns ActionResult.Succeeded. OnNewState,
 * OnReleaseStateContainer and Undo have empty bodies, so neither running nor undoing changes the
 * principal's status effects.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Utility.Profiler;
using Carbon.Core.Events;
using Carbon.Simulation.Data;
using Carbon.Core.Special;

namespace Carbon.Simulation
{
    /// <summary>
    /// Modifies the status effects of an entity.
    /// </summary>
    public sealed class ModifyStatusEffectAction : PrincipalActionBase<ModifyStatusEffectAction.State, Data.ModifyStatusEffectActionProvider>, IUndoAction
    {
        [CarbonProcess(CustomName =nameof(ModifyStatusEffectAction))]
        protected sealed override void OnNewState(State state)
        {
        }

        [CarbonProcess(CustomName =nameof(ModifyStatusEffectAction))]
        protected sealed override void OnReleaseStateContainer(State state)
        {
        }

        [CarbonProcess(CustomName =nameof(ModifyStatusEffectAction))]
        protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return ActionResult.Succeeded;
        }

        /// <summary>
        /// Accepts any ActionStateContainer and does not read it, so undoing leaves the principal
        /// as it was.
        /// </summary>
        [CarbonProcess(CustomName =nameof(ModifyStatusEffectAction)+nameof(Undo))]
        public void Undo(ActionStateContainer state)
        {
        }
        #region state

        public class State : ActionStateContainer
        {
            [CarbonProcess(CustomName = nameof(State) +nameof(GetChecksum), GenerateDataExtension = true)]
            public override int GetChecksum()
            {
                // Zero for every State, so checksums give no way to tell State instances apart.
                return 0;
            }
        }
        #endregion
    }
}
