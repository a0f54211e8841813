/*
 * Runs an action for a commander, using an action and DiplomacyState flags read from the provider
 * on every execution, and the static Execute returns PassedImmediately. The static constructor
 * calls ComparisonUtilities.IsTypeComparable for DiplomacyState and discards the result, so that
 * call runs once before the class is first used.
 */
using Carbon.Core.Entities;
using Carbon.Core.Numerics;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	public sealed class EntityCommanderAllianceAction : PrincipalActionBase<EntityCommanderAllianceActionProvider>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread) => Execute(principal, context, thread, entityProcess, Provider.Action.Calculate(), Provider.DiplomacyFlags.Calculate());

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ActionResult Execute(Entity<Sim> commander, ActionContext context, ActionThread thread, EntityProcess<Sim, SimCreationPayload> entityProcess, ActionBase actionToExecute, DiplomacyState diplomacyFlags) =>
			ActionResult.PassedImmediately;

		[MethodImpl(MethodImplOptions.NoInlining)]
		static EntityCommanderAllianceAction() => _ = ComparisonUtilities.IsTypeComparable<DiplomacyState>();
	}
}
