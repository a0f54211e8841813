/*
 * Runs a provider-supplied action on behalf of an owned entity, without per-run state. OnExecute
 * reads the action from the provider on each call and passes it to the static Execute, which
 * returns PassedImmediately.
 */
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	public sealed class EntityCommanderOwnerAction : PrincipalActionBase<EntityCommanderOwnerActionProvider>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread) => Execute(principal, thread, entityProcess, Provider.Action.Calculate());

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ActionResult Execute(Entity<Sim> ownedEntity, ActionThread thread, EntityProcess<Sim, SimCreationPayload> entityProcess, ActionBase actionToExecute) => ActionResult.PassedImmediately;
	}
}
