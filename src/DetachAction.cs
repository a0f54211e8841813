using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Action to detach entity from its principal
	/// </summary>
	public sealed class DetachAction : PrincipalActionBase<DetachActionProvider>
	{
		public DetachAction(DetachActionProvider actionProvider) : base(actionProvider)
		{
		}

		/// <summary>
		/// Execute the logic for this action
		/// </summary>
		protected override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			// The result of this check is discarded; Detach is called whether or not the component
			// exists.
			principal.HasComponent(AttachmentComponent.ComponentID);
			AttachmentHelpers.Detach(principal, dependencies.EntityProcess);
			// Success is returned regardless of what Detach does.
			return ActionResult.Success;
		}
	} // DetachAction
} // Carbon.Simulation
