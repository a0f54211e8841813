/*
 * Replaces a principal entity's idle targeting behaviour with the state the provider supplies, and
 * undo restores the entity's original idle state. Execute runs a fixed sequence of guards before
 * touching the entity. It records the principal in the action state only on success, and undo
 * later reads that record.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public sealed class OverrideIdleTargetingStateAction : PrincipalActionBase<OverrideIdleTargetingStateAction.State, OverrideIdleTargetingStateActionProvider>, IUndoAction
	{
		public class State : ActionStateContainer
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public override int GetChecksum()
			{
				return 0;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public State() { }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnNewState(State state) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnReleaseStateContainer(State state) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			return Execute(principal, provider.TargetingStateOverrideProvider, state);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static ActionResult Execute(Entity<Sim> entity, TargetingStateProvider targetingStateOverrideProvider, State state)
		{
			// The guard order sets the result. A disposed entity is Skipped, and one that already
			// has an override fails even when it is inactive. An inactive entity is Skipped, and
			// an empty provider fails.
			if (entity.IsDisposed)
				return ActionResult.Skipped;

			if (entity.HasIdleTargetingStateOverride())
				return ActionResult.Fail;

			if (entity.IsInactive())
				return ActionResult.Skipped;

			// An override of TargetingStateNone is refused. The assertion only reports an override
			// appearing on the entity at this point and does not change the Fail result.
			if (targetingStateOverrideProvider.Current is TargetingStateNone<Sim>)
			{
				SafeDebug.AssertMessage
				(
					condition: !entity.HasIdleTargetingStateOverride(),
					message: $"{nameof(entity)}.{nameof(entity.HasIdleTargetingStateOverride)}() has an unexpected value."
					+ $"\n({nameof(targetingStateOverrideProvider)}.{nameof(TargetingStateProvider.Current)} is {nameof(TargetingStateNone<Sim>)}, but {nameof(entity)}.{nameof(entity.HasIdleTargetingStateOverride)}() is returning true.)"
				);

				return ActionResult.Fail;
			}

			OverrideIdleTargetingStateForEntity(entity, targetingStateOverrideProvider.Current);

			// Storing the principal is what lets undo find the entity later.
			state.principal = entity;

			return ActionResult.Success;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUndoAction.Undo(ActionStateContainer state)
		{
			var entity = state.principal;

			if (entity.IsDisposed)
				return;

			// Undo does nothing for disposed entities, entities without targeting, or entities
			// whose override was already cleared.
			if (!entity.HasTargeting()) // sanity check
				return;

			if (entity.HasIdleTargetingStateOverride())
				ResetIdleTargetingStateForEntity(entity);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void OverrideIdleTargetingStateForEntity(Entity<Sim> entity, TargetingStateBase targetingStateOverride)
		{
			EntityBlueprint templateBlueprint = entity.Blueprint;
			TargetingStateBase originalIdleState = templateBlueprint.TargetingState.IdleState;

			// IdleState is first set back to the blueprint's idle state, and the override is then
			// stored separately alongside it.
			entity.State.Targeting.IdleState = originalIdleState;
			entity.State.Targeting.IdleStateOverride = targetingStateOverride;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ResetIdleTargetingStateForEntity(Entity<Sim> entity)
		{
			// Reset copies IdleStateOriginal back into IdleState and clears the override.
			entity.State.Targeting.IdleState = entity.State.Targeting.IdleStateOriginal;
			entity.State.Targeting.IdleStateOverride = null;
		}
	}
}
