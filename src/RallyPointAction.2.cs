/*
 * Sets a rally point from a principal toward a target. OnExecute forwards the principal, the
 * target and the context's event broadcaster to the static Execute, which returns
 * PassedImmediately, and no per-run state is kept.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	public sealed class RallyPointAction : AccessoryActionBase<RallyPointActionProvider>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override ActionResult OnExecute(Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread) => Execute(principal, accessory, context.EventBroadcaster);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ActionResult Execute(Entity<Sim> productionOwner, Target<Sim> accessory, IEventBroadcaster eventBroadcaster) => ActionResult.PassedImmediately;
	}
}
