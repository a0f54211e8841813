/*
 * Applies or removes techs on a principal and supports undo. A missing trigger context makes
 * OnExecute return SkipAction. Otherwise the provider's tech list and ModificationOperation go to
 * Execute together with the trigger context. Undo looks up the active tech controller by matching
 * request impacters with ComparisonOperator.Equal, removes each recorded tech that has a value,
 * then releases the controller to its pool.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;
using Carbon.Utilities.Pooling;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	public sealed partial class ModifyTechAction : PrincipalActionBase<ModifyTechAction.State, ModifyTechActionProvider>, IUndoAction
	{
		public partial class State : ActionStateContainer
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
		protected sealed override void OnReleaseStateContainer(State state) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			var actionTriggerContext = context.TriggerContext;
			if(actionTriggerContext == null)
			{
				return ActionResult.SkipAction;
			}

			return Execute(principal, Provider.TechsToApply.Calculate(), Provider.TechModification.Calculate(), actionTriggerContext);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Undo(ActionStateContainer state)
		{
			if(state is State contextState)
			{
				if(TryFindModifierOnRequestImpacters(contextState, ComparisonOperator.Equal, out var activeTechController))
				{
					foreach(var tech in contextState.Techs)
					{
						// Entries without a value are skipped instead of being removed as a
						// default tech.
						if(tech.HasValue)
							activeTechController.RemoveTech(tech.Value);
					}
				}

				// The release runs even when the lookup fails, returning whatever the out
				// parameter holds.
				ActiveTechControllerPool.TryRelease(activeTechController);
			}
		}
	}
}
