using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Fsm;
using Carbon.Core.Pooling;
using Carbon.Core.Utility.Profiler;
using Carbon.Service;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// An action is a unit of functionality that can be run in the context of a targetingStateMachine.
    /// For various reasons, immutability (or functional purity if you prefer) is a requirement for actions, so if an 
    /// action has any mutable state (as in, modifiable after construction), it must use the ActionStateContainer 
    /// to store the state in order for it to work in multi-threaded environment within the targeting StateMachine.
    /// Failing to observe this may lead to unknown, errors; including reactions meant for objects already
    /// returned to pool due to race conditions. </summary>
    public abstract class ActionBase
    {
        #region Properties

        /// <summary>
        /// The provider this action was built from.
        /// </summary>
        public abstract ActionProviderBase ActionProvider { get; }
        
        #endregion Properties

        #region Methods
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsActionStateful(ActionBase action)
        {
            // Only effect-provider actions count as stateful and need a separate state container.
            return (action is ActionEffectProviderBase);
        }
        
        #endregion Methods

        #region Execution Methods

        /// <summary>
        /// Mutable per-run data belongs in the passed state container, not in fields, as actions
        /// may run concurrently.
        /// </summary>
        public abstract ActionResult Execute(ActionStateContainer state, ref ActionContext context, ActionDependencies dependencies, ActionThread thread);

        // Optional optimization to cache state container
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual ActionStateContainer GetStateContainer()
        {
            // Stateless actions share the single None container; stateful overrides return their
            // own.
            return ActionStateContainer.None.Instance;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void ReleaseStateContainer(ActionStateContainer stateContainer)
        {
            // Nothing by default
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void ThreadTerminated(ActionStateContainer state)
        {
            // Nothing by default
        }

        #endregion Execution Methods

    }

    public abstract class ActionBase<TActionProvider> : ActionBase where TActionProvider : ActionProviderBase
    {
        protected readonly TActionProvider mActionProvider;

        #region Constructors
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ActionBase(TActionProvider actionProvider)
        {
            // Stored as readonly to keep the action immutable after construction.
            mActionProvider = actionProvider;
        }
        
        #endregion Constructors

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ActionResult Execute(ActionStateContainer state, ref ActionContext actionContext, ActionDependencies dependencies, ActionThread thread)
        {
            // Sealed forwarding point, so subclasses only implement OnExecute.
            return (OnExecute(state, ref actionContext, dependencies, thread));
        }
        
        protected abstract ActionResult OnExecute(ActionStateContainer state, ref ActionContext context, ActionDependencies dependencies, ActionThread thread);
        
        #endregion Methods
    }
}
