#region Using Directives

using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

#endregion Using Directives

namespace Carbon.Simulation
{
    /// <summary>
    /// Abstract action base for actions that publish events to an event broadcaster.
    /// </summary>
    /// <typeparam name="TEventType">The type of the event to publish.</typeparam>
    public abstract class EventActionBase<TEventType, TState, TActionProvider> : PrincipalActionBase<TState, TActionProvider>
        where TEventType : EventBase
        where TState : ActionStateContainer, new()
        where TActionProvider : ActionProviderBase
    {
        /// <summary>
        /// Sealed: subclasses only build the event. Publishing has no failure path, so every
        /// execution reports success.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override ActionResult OnExecute(TState state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            dependencies.EventBroadcaster.PublishEvent(GetEvent(principal, thread));

            return ActionResult.SuccessResult;
        }

        /// <summary>
        /// Called once per execution. The principal is the thread's entity, as resolved by
        /// PrincipalActionBase.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected abstract TEventType GetEvent(Entity<Sim> principal, ActionThread thread);
    }

    /// <summary>
    /// Abstract action base for stateless actions that publish events to an event broadcaster.
    /// </summary>
    /// <typeparam name="TEventType">The type of the event to publish.</typeparam>
    public abstract class EventActionBase<TEventType, TActionProvider> : PrincipalActionBase<TActionProvider>
        where TEventType : EventBase
        where TActionProvider : ActionProviderBase
    {
        /// <summary>
        /// Stateless form. It publishes exactly as the stateful version and likewise always
        /// succeeds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            dependencies.EventBroadcaster.PublishEvent(GetEvent(principal, thread));

            return ActionResult.SuccessResult;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected abstract TEventType GetEvent(Entity<Sim> principal, ActionThread thread);
    }
}
