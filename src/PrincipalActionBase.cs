/*
 * Serves as the base for actions that run on a principal entity with a pooled state. Each closed
 * generic type keeps its own static stack pool: GetStateContainer reserves a state and lets the
 * subclass initialize it, and ReleaseStateContainer lets the subclass clear it before returning
 * it. Execution validates the context principal, swaps it for the provider's relative entity,
 * marks the state active and passes both to the typed OnExecute.
 */
using System.Diagnostics;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Core.Providers;

namespace Carbon.Simulation
{
    public abstract class PrincipalActionBase<TState, TActionProvider> : ActionBase<TActionProvider> 
        where TState : ActionStateContainer, new() 
        where TActionProvider : ActionProviderBase
    {
        /// <summary>
        /// Passed as both sizes to the pool's Initialize; the pool is static, so every instance
        /// with the same TState and TActionProvider shares it.
        /// </summary>
        private const int kStatePoolSize = 400;
        private static readonly StackPool<TState> sStatePool;

        #region Static Constructor
        static PrincipalActionBase()
        {
            sStatePool = new StackPool<TState>(null);
            sStatePool.Initialize(kStatePoolSize, kStatePoolSize, true);
        }
        #endregion

        #region Properties
        public override ActionProviderBase ActionProvider { get { return mActionProvider; } }
        protected abstract ActionResult OnExecute(TState state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread);
        #endregion

        #region Constructor
        protected PrincipalActionBase(TActionProvider actionProvider)
            : base(actionProvider) { }
        #endregion

        #region StatefulLogic
        #region State Pooling
        public sealed override void ThreadTerminated(ActionStateContainer state)
        {
            OnThreadTerminated(state as TState);
        }
        public sealed override ActionStateContainer GetStateContainer()
        {
            TState actionState = sStatePool.Reserve();
            // OnNewState runs on every reservation, so reused containers are reset here;
            // AttackMoveAction relies on this to restore its first-execute marker.
            OnNewState(actionState);
            return actionState;
        }
        public sealed override void ReleaseStateContainer(ActionStateContainer stateContainer)
        {
            TState actionState = (TState)stateContainer;
            // The subclass hook runs before the release, so it can drop references while this
            // action still holds the state.
            OnReleaseStateContainer(actionState);
            sStatePool.Release(actionState);
        }
        protected virtual void OnNewState(TState state)
        {

        }
        protected virtual void OnReleaseStateContainer(TState state)
        {

        }
        #endregion
        #region Execution
        protected override ActionResult OnExecute(ActionStateContainer stateContainer, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            //Validate Principal
            Entity<Sim> principal = context.Principal;
            // An invalid principal, or one whose relative entity cannot be found, fails before the
            // subclass sees the state.
            if (principal.IsValid == false)
            {
                return ActionResult.Failure;
            }

            //Set to the relative principal
            if (EntityRelationHelper<Sim>.TryFindRelativeEntity(principal, mActionProvider.PrincipalRelativeEntity, out principal) == false)
            {
                return ActionResult.Failure;
            }

            //Make sure we have the correct, initialized, container
            TState actionState = stateContainer.GetState<TState>();
            actionState.IsActive = true;

            return OnExecute(actionState, principal, ref context, dependencies, thread);
        }
        protected virtual void OnThreadTerminated(TState state)
        {

        }
        [Conditional("DEBUG")]
        private static void AssertValidActionStateContainerType(ActionStateContainer stateContainer, ActionProviderBase actionProvider)
        {
        }
        #endregion
        #endregion
    }
}
