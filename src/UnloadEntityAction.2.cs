using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Try to remove a specific entity (via relationship) from being an occupant of another entity, always using "unload" logic for the given principal.
	/// </summary>
	public sealed class UnloadEntityAction : EntityAccessoryActionBase<UnloadEntityActionProvider>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override ActionResult OnExecute(Entity<Sim> principal, Entity<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			var eventBroadcaster = context.SimContext.Service<IEventBroadcaster>();
			return Execute(principal, accessory, eventBroadcaster);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ActionResult Execute(Entity<Sim> hostEntity, Entity<Sim> occupantEntity, IEventBroadcaster eventBroadcaster)
		{
			var hostAccessor = hostEntity.Accessor();
			// A false result from Unload fails the action.
			var removed = hostAccessor.Unload(occupantEntity, eventBroadcaster);
			
			return removed 
				? ActionResult.Success 
				: ActionResult.Fail;
		}
	}
}
