/*
 * Applies a health-over-time effect from a principal to a target. OnExecute gathers the interval
 * length, vitals operator, kill permission, exclusion attributes and game attributes from the
 * provider. It adds the context's event broadcaster and the thread, then passes everything to the
 * static Execute, which returns PassedImmediately.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	public sealed class HealthOverTimeAction : AccessoryActionBase<HealthOverTimeAction.State, HealthOverTimeActionProvider>
	{
		public class State : ActionStateContainer
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public override int GetChecksum() => base.GetChecksum();

			[MethodImpl(MethodImplOptions.NoInlining)]
			public State()
			{
				ResultCallback = OnActionCompleted;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnNewState(State state) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			var gameAttributes = Provider.GameAttributes.Calculate();

			// The principal is passed twice, once as the acting entity and again as damageSource,
			// so the effect is attributed to the entity running the action.
			return Execute(principal, accessory, principal, Provider.IntervalLength.Calculate(), Provider.Operation.Calculate(),
				Provider.CanKill.Calculate(), state, Provider.VitalsExclusionAttributes.Calculate(), gameAttributes, context.EventBroadcaster, thread);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static ActionResult Execute(Entity<Sim> principal, Target<Sim> accessory, Entity<Sim> damageSource, Real intervalLength, VitalsOperator operation, bool canKill,
			 State state, VitalsExclusionAttributes vitalsExclusionAttributes, GameAttributes gameAttributes, IEventBroadcaster eventBroadcaster, ActionThread thread) => ActionResult.PassedImmediately;
	}
}
