using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Carbon.Core.Utility.Logging;
using Carbon.Simulation.Data;
using Carbon.Simulation.Goals;

namespace Carbon.Simulation
{
	public sealed partial class MoveAction : AccessoryActionBase<MoveAction.State, MoveActionProvider>
	{
		#region Action Execution
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnNewState(State state)
		{
			// Just try to bind into pathfinder cache every time a new state is spawned -> less overhead
			state.pathfinderCache.TryBindToCache(this.gameSimulation.entityTable.services, this.gameSimulation.runtimeUnit.GetSeed());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			// The goal handle lives in the state, so one already set here means the earlier goal
			// was not destroyed through OnGoalExiting before this state ran again.
			if (state.moveGoal.IsCreated)
			{
				debugLog.Error("[MoveAction] A move goal is already created for this MoveAction, should not happen. It could cause memory leaks!");
			}

			return Execute(state, principal, accessory);
		}

		/// <summary>
		/// Creates a move goal for the owner on the first call and afterwards only retargets it, so
		/// at most one goal per owner is kept in the goal service.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ActionResult Execute(State state, Entity<Sim> goalOwner, Target<Sim> moveTarget)
		{
			// If nothing to do, return
			if (state.HasReachedFinalDestination())
			{
				return ActionResult.Success();
			}

			ref var goalService = ref state.gameSimulation.Goals;
			bool motionGoalAlreadyExists = goalService.Contains(goalOwner);
			// Contains is keyed by owner alone, so a goal created by another state for the same
			// owner is retargeted here rather than duplicated.
			if (!motionGoalAlreadyExists)
			{
				// Create move goal
				var moveGoal = new MoveGoal
				{
					destination = new MoveGoal.Target { entity = moveTarget.entity, position = moveTarget.position },
					pathfinderCache = state.pathfinderCache,
					motionGoalSatisfiedRange = state.motionGoalSatisfiedRange
				};

				// State object only needs to store a bool if the goal is currently set or not
				state.moveGoal = goalService.Create(goalOwner, moveGoal);
			}
			else
			{
				// Taken by ref so the new destination is written into the stored goal and not into
				// a copy.
				ref var moveGoal = ref goalService.GetGoal<MoveGoal>(goalOwner);
				moveGoal.destination.Set(moveTarget.entity, moveTarget.position);
			}

			return ActionResult.Success();
		}
		#endregion

		#region State Container
		public partial class State : ActionStateContainer
		{
			// Notice: All states have to be stored in here since state containers (ActionStateContainer) can be recycled.
			// Every action is a singleton service, which means we can not store any state information inside the action itself.
			[MethodImpl(MethodImplOptions.NoInlining)]
			public State() => this.gameSimulation.Events.GoalExiting.Listen(OnGoalExiting);

			/// <summary>
			/// Fires for every exiting goal the event reports, not only this state's; Destroy takes
			/// the handle by ref so it can reset it.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			private void OnGoalExiting(Entity<Sim> entity, GoalResult goalResult)
			{
				// Clear/Destroy goal
				this.gameSimulation.Goals.Destroy(entity, ref this.moveGoal);
			}

			/// <summary>
			/// Only the reached flag is hashed: 314160 when the destination is reached, 942478
			/// otherwise.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public override int GetChecksum()
			{
				// Notice that you always want to add 1, otherwise any state that has a zero (0) in the first value will lead to a zero checksum.
				return 1 + 314159 * (HasReachedFinalDestination() ? 1 : 3);
			}
		}
		#endregion
	}
}
