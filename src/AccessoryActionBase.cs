/*
 * Adds an accessory-target check on top of the principal-action pipeline. The sealed principal
 * OnExecute reads the accessory from the action context and fails when it is invalid, unless the
 * constructor allowed invalid targets. Otherwise it forwards to a new abstract overload that also
 * receives the accessory, so subclasses implement that overload instead.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Providers;
using Carbon.Core.Services;

namespace Carbon.Simulation
{
    public abstract class AccessoryActionBase<TState, TActionProvider> : PrincipalActionBase<TState, TActionProvider>
        where TState : ActionStateContainer, new()
        where TActionProvider : ActionProviderBase
    {
        #region Properties
        protected bool mAllowInvalidTarget;
        protected abstract ActionResult OnExecute(TState state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread);
        #endregion

        #region Constructor
        protected AccessoryActionBase(TActionProvider actionProvider, bool allowInvalidTarget = false)
            : base(actionProvider) 
        {
            mAllowInvalidTarget = allowInvalidTarget;
        }
        #endregion

        #region Execution
        protected sealed override ActionResult OnExecute(TState state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            //Validate Accessory
            Target<Sim> accessory = context.Accessory;
            // With the default allowInvalidTarget of false, an invalid accessory ends the action
            // with Failure before any subclass code runs.
            if (mAllowInvalidTarget == false && accessory.TargetIsValid == false)
            {
                return ActionResult.Failure;
            }

            return OnExecute(state, principal, accessory, ref context, dependencies, thread);
        }
        #endregion
    }
}
