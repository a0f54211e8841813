/*
 * Produces entities from a blueprint for a principal. OnExecute passes the principal as both the
 * production owner and the payer, along with the context's event broadcaster, the provider's
 * blueprint and amount, and the actionTable of production event triggers. These go to the internal
 * static Execute, which returns PassedImmediately.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;
using static Carbon.Simulation.Data.ProductionLoadoutAttributes;

namespace Carbon.Simulation
{
	public sealed partial class ProduceEntityAction : PrincipalActionBase<ProduceEntityActionProvider>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread) => Execute(principal, principal, context.EventBroadcaster, Provider.BlueprintToProduce.Calculate(), Provider.AmountToProduce.Calculate(), actionTable);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static ActionResult Execute(Entity<Sim> productionOwner, Entity<Sim> payerEntity, IEventBroadcaster eventBroadcaster, EntityBlueprint blueprintToProduce,
											  int amountToProduce, EventTriggerCollection<ProductionEventID, ProductionSimEventTrigger> actionTable) => ActionResult.PassedImmediately;
	}
}
