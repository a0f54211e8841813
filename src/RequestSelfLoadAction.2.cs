using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Tells the accessor to self-load the principal entity.
	/// </summary>
	/// <remarks>
	/// This action is only to be used for retroactive exit actions.
	/// </remarks>
	public sealed class RequestSelfLoadAction : EntityAccessoryActionBase<RequestSelfLoadActionProvider>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override ActionResult OnExecute(Entity<Sim> principal, Entity<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			var eventBroadcaster = context.SimContext.Service<IEventBroadcaster>();
			return Execute(principal, accessory, eventBroadcaster);
		}

		/// <summary>
		/// The occupant is the principal and the host is the accessory, which is the reverse of the
		/// argument order in UnloadEntityAction.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ActionResult Execute(Entity<Sim> occupantEntity, Entity<Sim> hostEntity, IEventBroadcaster eventBroadcaster)
		{
			// The accessor's result maps directly to Success or Fail.
			return LocationalAccessor.HandleSelfLoadRequest(occupantEntity, hostEntity, eventBroadcaster) 
				? ActionResult.Success 
				: ActionResult.Fail;
		}
	}
}
