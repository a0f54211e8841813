namespace Carbon.Simulation
{
	using Carbon.Core;
	using Carbon.Core.Entities;
	using Carbon.Core.Events;
	using Carbon.Simulation.Data;

	/// <summary>
	/// Kills or despawns the principal by posting a request event, or destroys it at once.
	/// </summary>
	public sealed class RemoveEntityAction : PrincipalActionBase<RemoveEntityActionProvider>
	{
		internal RemoveEntityAction(RemoveEntityActionProvider actionProvider) : base(actionProvider)
		{ }

		protected sealed override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread) =>
			Execute(principal, mActionProvider.RemoveMethod, dependencies.EntityProcess);

		public static ActionResult Execute(Entity<Sim> principal, DespawnMethod removeMethod, IEventBroadcaster eventBroadcaster)
		{
			// Commander entities are never removed through this action.
			if(EntityExtensions.HasComponent<Sim, Commander<Sim>>(principal, Commander<Sim>.ComponentID))
			{
				return ActionResult.Failure;
			}

			// Other DespawnMethod values post nothing but still report success.
			switch (removeMethod)
			{
				case DespawnMethod.Kill:
					// The kill is posted without any other entity; both extra arguments are None.
					eventBroadcaster.Post(TriggerEntityKillRequestEvent.GetEvent(principal, Entity<Sim>.None, Entity<Sim>.None));
					break;
				case DespawnMethod.Despawn:
					eventBroadcaster.Post(TriggerEntityDespawnEvent.GetEvent(principal));
					break;
				case DespawnMethod.ImmediateDestroy:
					// Destroyed at once by the entity process that broadcasts, posting nothing.
					((IEntityMaker<Sim, SimCreationPayload>)eventBroadcaster).DespawnEntity(principal);
					break;
			}

			return ActionResult.Success;
		}
	}
}
