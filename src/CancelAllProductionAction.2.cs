/*
 * Cancels every production job on the principal and broadcasts one cancellation event per
 * cancelled job. It reports failure when there was nothing to cancel.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Cancels all jobs on the target entity's production component.
	/// </summary>
	public sealed class CancelAllProductionAction : PrincipalActionBase<CancelAllProductionActionProvider>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			return Execute(principal, context.SimContext.Service<IEventBroadcaster>());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ActionResult Execute(Entity<Sim> principal, IEventBroadcaster eventBroadcaster)
		{
			Entity<Sim> entity = principal;

			// The result list is borrowed from a pool for this scope and returned when the method
			// exits, so it is read only inside this method.
			using var scope = DisposableProductionJobResultListPool.Default.CheckOutExclusiveScope(out var jobResults);
			entity.State.Production.Cancel(jobResults);

			foreach (var result in jobResults)
				eventBroadcaster.Dispatch(new EntityProductionEvent(EntityProductionEvent.ProductionState.ProductionCancelled, result.Request.EntityBlueprint, entity));

			// When no jobs were cancelled, the action reports Fail rather than Success.
			return jobResults.Count is 0
				? ActionResult.Fail
				: ActionResult.Success;
		}
	}
}
