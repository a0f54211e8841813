/*
 * Serves as the base for actions whose whole effect is one event. The sealed OnExecute asks the
 * subclass to build the event from its state, context and thread, posts it on the entity process
 * and reports Success at once.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public abstract class EventActionBase<TEventType, TState, TActionProvider> : PrincipalActionBase<TState, TActionProvider>
        where TEventType : EventBase
        where TState : ActionStateContainer, new()
        where TActionProvider : ActionProviderBase
    {
        protected abstract TEventType GetEvent(TState state, ActionContext context, ActionThread thread);

        public EventActionBase(TActionProvider actionProvider)
            : base(actionProvider) { }

        protected sealed override ActionResult OnExecute(TState state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            dependencies.EntityProcess.Post(GetEvent(state, context, thread));

            return ActionResult.Success;
        }
    }
}
