/*
 * Base for actions that only broadcast one event. The subclass builds the event for the resolved
 * principal, and this base posts it through the entity process and reports Success at once,
 * whatever the event later does.
 */
namespace Carbon.Simulation
{
	using Carbon.Core;
	using Carbon.Core.Entities;
	using Carbon.Core.Events;

	public abstract class EventActionBase<TEventType, TActionProvider> : PrincipalActionBase<TActionProvider>
		where TEventType : EventBase
		where TActionProvider : ActionProviderBase
	{
		public EventActionBase(TActionProvider actionProvider) : base(actionProvider) { }

		protected sealed override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			dependencies.EntityProcess.Post(GetEvent(principal, thread));
			return ActionResult.Success;
		}

		protected abstract TEventType GetEvent(Entity<Sim> principal, ActionThread thread);
	}
}
