/*
 * Two garrison actions that only validate and post requests. Loading needs garrison attributes on
 * the host and occupant attributes on the accessory, then posts a load request carrying the
 * occupant data. Unloading checks only the host and posts an unload-all request.
 */
namespace Carbon.Simulation
{
	using Carbon.Core;
	using Carbon.Core.Entities;
	using Carbon.Simulation.Data;

	public sealed class LoadEntityAction : EntityAccessoryActionBase<LoadEntityActionProvider>
	{
		/// <summary>
		/// Passing false makes an invalid accessory target fail in the base before Execute is
		/// reached.
		/// </summary>
		public LoadEntityAction(LoadEntityActionProvider actionProvider) : base(actionProvider, false) { }

		protected override ActionResult OnExecute(Entity<Sim> principal, Entity<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread) =>
			Execute(principal, accessory, dependencies.EntityProcess);

		public static ActionResult Execute(Entity<Sim> hostEntity, Entity<Sim> occupantEntity, Core.Events.IEventBroadcaster eventBroadcaster)
		{
			// Either failed attribute lookup returns Failure without posting anything.
			if (BuffableHelper.GetBuffedElement<GarrisonAttributes, Sim>(hostEntity) is null)
			{
				return ActionResult.Failure;
			}

			var occupantData = BuffableHelper.GetBuffedElement<GarrisonOccupantAttributes, Sim>(occupantEntity);

			if(occupantData is null)
			{
				return ActionResult.Failure;
			}

			eventBroadcaster.Post(LoadEntityRequestEvent.GetEvent(hostEntity, occupantEntity, occupantData));

			return ActionResult.Success;
		}
	}

	public sealed class UnloadAllAction : PrincipalActionBase<UnloadAllActionProvider>
	{
		public UnloadAllAction(UnloadAllActionProvider actionProvider) : base(actionProvider) { }

		protected override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread) =>
			Execute(principal, dependencies.EntityProcess);

		public static ActionResult Execute(Entity<Sim> hostEntity, Core.Events.IEventBroadcaster eventBroadcaster)
		{
			if(BuffableHelper.GetBuffedElement<GarrisonAttributes, Sim>(hostEntity) is null)
			{
				return ActionResult.Failure;
			}

			eventBroadcaster.Post(UnloadAllFromHostRequestEvent.GetEvent(hostEntity));

			return ActionResult.Success;
		}
	}
}
