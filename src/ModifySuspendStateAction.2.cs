/*
 * Declares an action that changes the principal's suspend state, with its own State container and
 * undo through IUndoAction. OnExecute returns ActionResult.Succeeded. OnNewState,
 * OnReleaseStateContainer and Undo have empty bodies, so neither running nor undoing changes the
 * principal's suspend state.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Utility.Profiler;
using Carbon.Core.Events;
using Carbon.Core.Special;

namespace Carbon.Simulation
{
    /// <summary>
    /// Modifies the suspend state of the entity.
    /// </summary>
    public sealed class ModifySuspendStateAction : PrincipalActionBase<ModifySuspendStateAction.State, ModifySuspendStateActionProvider>,
                                                    IUndoAction
    {
        /// <summary>
        /// Unlike the other hooks this one is not marked sealed, but the class is sealed, so no
        /// subclass can override it further.
        /// </summary>
        [CarbonProcess(CustomName =nameof(ModifySuspendStateAction))]
        protected override void OnNewState(State state)
        {
        }

        [CarbonProcess(CustomName =nameof(ModifySuspendStateAction))]
        protected sealed override void OnReleaseStateContainer(State state)
        {
        }

        [CarbonProcess(CustomName =nameof(ModifySuspendStateAction))]
        protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return ActionResult.Succeeded;
        }

        /// <summary>
        /// Accepts any ActionStateContainer without reading it, so undoing changes nothing on the
        /// principal.
        /// </summary>
        [CarbonProcess(CustomName =nameof(ModifySuspendStateAction))]
        public void Undo(ActionStateContainer state)
        {
        }
        #region state

        public class State : ActionStateContainer
        {
            [CarbonProcess(CustomName = nameof(State) +nameof(GetChecksum), GenerateDataExtension = true)]
            public override int GetChecksum()
            {
                // Zero for every State, so checksums cannot tell instances apart.
                return 0;
            }
        }
        #endregion
    }
}
