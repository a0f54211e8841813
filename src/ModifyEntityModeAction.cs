/*
 * Switches the principal into the provider's configured mode by posting a mode-change request
 * event; the action reports Success right after posting, without waiting for the mode to change.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class ModifyEntityModeAction : PrincipalActionBase<ModifyEntityModeActionProvider>
    {
        #region Constructor
        public ModifyEntityModeAction(ModifyEntityModeActionProvider actionProvider)
            : base(actionProvider) { }
        #endregion

        #region Execution
        protected override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            dependencies.EntityProcess.Post(ModifyEntityModeRequestEvent.GetEvent(
                principal,
                mActionProvider.ModeToEnter));
            return ActionResult.Success;
        }
        #endregion
    }
}
