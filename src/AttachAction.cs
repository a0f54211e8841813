using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Action to attach to a target.
	/// </summary>
	public sealed class AttachAction : EntityAccessoryActionBase<AttachActionProvider>
	{
		public AttachAction(AttachActionProvider actionProvider) : base(actionProvider, false)
		{
		}

		/// <summary>
		/// Execute the logic for this action
		/// </summary>
		protected override ActionResult OnExecute(Entity<Sim> principal, Entity<Sim> accessoryEntity, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			// Attach runs only when CanAttach passes; otherwise the action fails with nothing
			// changed.
			if(!AttachmentHelpers.CanAttach(principal, accessoryEntity))
			{
				return ActionResult.Failure;
			}
			// The offset and detach option come from the provider, so each provider sets how and
			// when the attachment ends.
			AttachmentHelpers.Attach(principal, accessoryEntity, mActionProvider.Offset, mActionProvider.DetachOption, dependencies.EntityProcess);

			return ActionResult.Success;
		}
	} // AttachAction
} // Carbon.Simulation
