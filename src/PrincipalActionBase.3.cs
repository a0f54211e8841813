/*
 * Base for actions whose principal is the thread's entity. The stateful class manages the pool
 * lifecycle of its state type. GetStateContainer acquires a pooled TState, attaches the provider
 * and runs OnNewState. ReleaseStateContainer checks the state's type in DEBUG builds, runs
 * OnReleaseStateContainer and returns the state to the pool. OnExecute casts the untyped state to
 * TState and passes it, with thread.Entity, to the typed overload. The stateless class does the
 * same without a state.
 */
#region Using Directives

using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Pipeline;
using Carbon.Core;
using Carbon.Core.Entities;

#endregion

namespace Carbon.Simulation
{
    /// <summary>
    /// Action that directly acts on a single entity.
    /// </summary>
    /// <typeparam name="TState">Type of the action state this action uses.</typeparam>
    public abstract class PrincipalActionBase<TState, TActionProvider> : ActionBase<TActionProvider>
        where TState : ActionStateContainer, new()
        where TActionProvider : ActionProviderBase
    {
        /// <inheritdoc/>
        public override ActionProviderBase ActionProvider
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_actionProvider;
            }
        }

        /// <summary>
        /// The static constructor runs once per closed generic type and registers a factory for
        /// TState with the TState pool.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static PrincipalActionBase()
        {
            PipelineObjectPool<TState>.Init(() => new TState());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override void ThreadTerminated(ActionStateContainer state)
        {
            // The as-cast yields null for a state of another type, so OnThreadTerminated overrides
            // receive null rather than an exception.
            OnThreadTerminated(state as TState);
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override ActionStateContainer GetStateContainer()
        {
            var state = PipelineObjectPool<TState>.Acquire();
            // The provider is attached before OnNewState runs, so the hook sees a state already
            // tied to this action's provider.
            state.ActionProvider = m_actionProvider;
            OnNewState(state as TState);
            return state;
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override void ReleaseStateContainer(ActionStateContainer stateContainer)
        {
            // Because of Conditional("DEBUG"), calls to this check are removed in other builds,
            // and a mismatched state then fails at the cast below with InvalidCastException.
            AssertValidActionStateContainerType(stateContainer, m_actionProvider);

            var typedState = (TState)stateContainer;
            // The hook runs before the pool gets the object back, so its fields are reset before
            // another acquire can hand it out.
            OnReleaseStateContainer(typedState);
            PipelineObjectPool<TState>.Release(typedState);
        }

        /// <summary>
        /// Called when a new state is acquired from the global pool.
        /// </summary>
        /// <param name="state">The new state object.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnNewState(TState state)
        {
        }

        /// <summary>
        /// Called right before an state is returned to the global pool.
        /// </summary>
        /// <param name="state">The state being released.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnReleaseStateContainer(TState state)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(
            ActionStateContainer stateContainer,
            ref ActionContext context,
            ActionDependencies dependencies,
            ActionThread thread)
        {
            // A state of the wrong type throws InvalidCastException here.
            var typedState = (TState)stateContainer;
            // The principal is always the thread's entity; the accessory base classes add the
            // target on top of it.
            var entity = thread.Entity;

            return OnExecute(typedState, entity, ref context, dependencies, thread);
        }

        protected abstract ActionResult OnExecute(TState state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread);

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnThreadTerminated(TState state)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private static void AssertValidActionStateContainerType(ActionStateContainer stateContainer, ActionProviderBase actionProvider)
        {
            // A fresh pooled instance serves as the reference, and runtime types are compared for
            // exact equality rather than assignability. The instance is returned to the pool only
            // when the types match.
            var instanceActionStateContainer = PipelineObjectPool<TState>.Acquire();
            instanceActionStateContainer.ActionProvider = actionProvider;

            if (stateContainer.GetType() != instanceActionStateContainer.GetType())
            {
                throw new System.InvalidOperationException($"Type mismatch between the input ActionStateContainer and the expected action state container. Please ensure the action type matches the proper state type. Action {actionProvider.GetType()}, state input {stateContainer.GetType()}, state expected {typeof(TState)}");
            }

            PipelineObjectPool<TState>.Release(instanceActionStateContainer);
        }
    }

    /// <summary>
    /// Stateless action that directly acts on a single entity.
    /// </summary>
    public abstract class PrincipalActionBase<TActionProvider> : ActionBase<TActionProvider>
        where TActionProvider : ActionProviderBase
    {
        /// <inheritdoc/>
        public override ActionProviderBase ActionProvider
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_actionProvider;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(
            ActionStateContainer stateContainer,
            ref ActionContext context,
            ActionDependencies dependencies,
            ActionThread thread)
        {
            // Stateless actions ignore stateContainer and receive only the thread's entity.
            var entity = thread.Entity;

            return OnExecute(entity, ref context, dependencies, thread);
        }

        protected abstract ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread);
    }
}
