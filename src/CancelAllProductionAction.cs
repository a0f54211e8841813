/*
 * Cancels production by posting a CancelAllProductionRequestEvent for the principal. The static
 * Execute lets other code post the same request through any event broadcaster, and OnExecute
 * passes the entity process.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Action to cancel all production for a given entity and refund the associated resource cost
	/// </summary>
	public sealed class CancelAllProductionAction : PrincipalActionBase<CancelAllProductionActionProvider>
	{
		public CancelAllProductionAction(CancelAllProductionActionProvider actionProvider) : base(actionProvider)
		{
		}

		protected override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			return Execute(principal, dependencies.EntityProcess);
		}

		public static ActionResult Execute(Entity<Sim> principal, IEventBroadcaster eventBroadcaster)
		{
			if (principal.HasComponent(ProductionComponent.ComponentID))
			{
				// Success only means the request was posted; the cancel itself happens wherever
				// the event is handled.
				eventBroadcaster.Post(CancelAllProductionRequestEvent.GetEvent(principal));
				return ActionResult.Success;
			}

			// Entities without a production component fail and nothing is posted.
			return ActionResult.Failure;
		}
	} // CancelAllProductionAction
} // Carbon.Simulation
