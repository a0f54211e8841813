/*
 * Overrides the idle targeting state of an entity and of its weapons, and can undo that. Execute
 * sets OverriddenIdleTargetingState on the principal's TargetingStateMachine and on each weapon
 * entity that has one, and records every changed entity in the state. Undo walks that record and
 * sets each override back to null. The record is cleared only when the state container is
 * released.
 */
using System;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;


namespace Carbon.Simulation
{
	/// <summary>
	/// Action used to override the idle targeting state of an entity and its weapons.
	/// </summary>
	public sealed class OverrideIdleTargetingStateAction : PrincipalActionBase<OverrideIdleTargetingStateAction.State, OverrideIdleTargetingStateActionProvider>, IUndoAction
	{

		public class State : ActionStateContainer
		{
			#region Members
			public readonly Collection<Entity<Sim>> ModifiedEntities = new Collection<Entity<Sim>>(5);

			#endregion Members

			#region Overloaded ActionStateContainer Methods
			/// 
			/// <see cref="ActionStateContainer.GetChecksum"/>
			/// 
			public override int GetChecksum()
			{
				// The checksum reflects only how many entities were changed, not which ones.
				return ModifiedEntities.Count;
            }
			#endregion Overloaded ActionStateContainer Methods
		}

		#region Construction

		public OverrideIdleTargetingStateAction(OverrideIdleTargetingStateActionProvider actionProvider) : base(actionProvider)
		{
		}

		#endregion Construction

		#region Overloaded ActionBase Methods

		/// <summary>
		/// Get a new state container instance to service this action
		/// </summary>
		/// 
		/// <see cref="ActionBase.OnNewState"/>
		protected sealed override void OnNewState(State state)
		{
		}

		protected sealed override void OnReleaseStateContainer(State state)
		{
			state.ModifiedEntities.Clear();
		}

		protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			// The provider's TargetingState is cast to TargetingStateProvider. GetTargetingState
			// is called once, and the single state object it returns is given to every entity
			// overridden in this run.
			return Execute(principal, (TargetingStateProvider)mActionProvider.TargetingState, state);
		}
		#endregion Overloaded ActionBase Methods

		#region Private Methods
		private static ActionResult Execute(Entity<Sim> entity, TargetingStateProvider targetingStateOverrideProvider, State state)
		{
			// Get any valid targeting state mechines
			TargetingStateMachine principalTargetingStateMachine = entity.GetComponent<TargetingStateMachine>(TargetingStateMachine.ComponentID);
			WeaponEntityArray<Sim> weaponEntityArray = entity.GetComponent<WeaponEntityArray<Sim>>(WeaponEntityArray<Sim>.ComponentID);
			// Execute fails only when the entity has neither a targeting state machine nor a
			// weapon array. A weapon array whose weapons all lack a machine still ends in Success,
			// with nothing recorded for those weapons.
			if (principalTargetingStateMachine == null && weaponEntityArray == null)
			{
				return ActionResult.Failure;
			}

			// Get the targeting state
			var targetingState = targetingStateOverrideProvider.GetTargetingState();

			// Override any valid targeting state machines
			if (principalTargetingStateMachine != null)
			{
				OverrideIdleTargetingStateForEntity(entity, targetingState);
				// The principal is recorded before its weapons, so Undo resets it first.
				state.ModifiedEntities.Add(entity);
			}

			if (weaponEntityArray != null)
			{
				foreach (var weaponEntity in weaponEntityArray.AllWeapons)
				{
					// Weapon entities without a targeting state machine are skipped.
					if (weaponEntity.WeaponEntity.GetComponent<TargetingStateMachine>(TargetingStateMachine.ComponentID) == null)
					{
						continue;
					}
					OverrideIdleTargetingStateForEntity(weaponEntity.WeaponEntity, targetingState);
					state.ModifiedEntities.Add(weaponEntity.WeaponEntity);
				}
			}

			return ActionResult.Success;
		}

		void IUndoAction.Undo(ActionStateContainer state)
		{
			State modState = (State)state;
			foreach (var entity in modState.ModifiedEntities)
			{
				// Entities that are no longer valid are skipped. Valid ones have their override
				// set to null, even if a different override was set on them later.
				if (entity.IsValid)
				{
					ResetIdleTargetingStateForEntity(entity);
				}
			}
		}

		private static void OverrideIdleTargetingStateForEntity(Entity<Sim> entity, TargetingStateBase targetingStateOverride)
		{
			// There is no null check here because both callers pass only entities already known to
			// have a TargetingStateMachine.
			var targetingStateMachine = entity.GetComponent<TargetingStateMachine>(TargetingStateMachine.ComponentID);
			targetingStateMachine.OverriddenIdleTargetingState = targetingStateOverride;
		}

		private static void ResetIdleTargetingStateForEntity(Entity<Sim> entity)
		{
			var targetingStateMachine = entity.GetComponent<TargetingStateMachine>(TargetingStateMachine.ComponentID);
			targetingStateMachine.OverriddenIdleTargetingState = null;
		}

		#endregion Private Methods
	} // OverrideIdleTargetingStateAction
} // Carbon.Simulation
