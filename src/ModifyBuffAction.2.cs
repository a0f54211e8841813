/*
 * Applies or removes buffs on a principal and can undo them. Execution is skipped when the context
 * has no trigger context. Otherwise the provider's buff list and ModificationOperation go to the
 * static Execute, with the trigger context acting as the event broadcaster. Undo finds the active
 * buff controller through the state's request impacters, removes each recorded buff and then
 * returns the controller to its pool.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;
using Carbon.Utilities.Pooling;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	public sealed partial class ModifyBuffAction : PrincipalActionBase<ModifyBuffAction.State, ModifyBuffActionProvider>, IUndoAction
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
		protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			// A null trigger context yields SkipAction, so Execute never receives a null
			// broadcaster from this path.
			var actionTriggerContext = context.TriggerContext;
			if(actionTriggerContext == null)
			{
				return ActionResult.SkipAction;
			}

			return Execute(principal, Provider.BuffsToApply.Calculate(), Provider.BuffModification.Calculate(), actionTriggerContext);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ActionResult Execute(Entity<Sim> entityToBuff, BuffAttributes[] buffsToApply, ModificationOperation buffModification, IEventBroadcaster eventBroadcaster, bool processRequestImmediately = false) => ActionResult.PassedImmediately;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Undo(ActionStateContainer state)
		{
			if(state is State contextState)
			{
				if(TryFindBuffOnRequestImpacters(contextState, out var activeBuffController))
				{
					foreach(var buff in contextState.Buffs)
					{
						// GetValueOrDefault passes the default buff value for entries that hold
						// none.
						activeBuffController.RemoveBuff(buff.GetValueOrDefault());
					}
				}

				// The release runs whether or not the lookup succeeded, so the pool also receives
				// the out value left by a failed lookup.
				ActiveBuffControllerPool.TryRelease(activeBuffController);
			}
		}
	}
}
