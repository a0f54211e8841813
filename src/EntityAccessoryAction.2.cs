/*
 * Handles an entity-on-entity accessory action that keeps no per-run state. OnExecute ignores all
 * of its inputs and returns PassedImmediately, so it finishes within the same call.
 */
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	public sealed class EntityAccessoryAction : EntityAccessoryActionBase<EntityAccessoryActionProvider>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override ActionResult OnExecute(Entity<Sim> principal, Entity<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread) => ActionResult.PassedImmediately;
	}
}
