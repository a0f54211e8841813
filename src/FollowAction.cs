using Carbon.Core;
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Carbon.Simulation.Delegates;

namespace Carbon.Simulation
{
	/// <summary>
	/// Action used to make an entity follow another entity.
	/// Can be executed with same entity as principal and accessory
	/// </summary>
	public sealed class FollowAction : EntityAccessoryActionBase<FollowAction.State, FollowActionProvider>
	{
		/// <summary>
		/// State container for the action.
		/// </summary>
		public class State : ActionStateContainer
		{
			#region Members
			public GoalResult CallbackResult;
			/// <summary>
			/// Unlike AttackGroundAction, first-run status is an explicit flag because there is no
			/// stored principal to test.
			/// </summary>
			public bool FirstExecute;
			#endregion Members

			#region Construction

			#endregion Construction

			#region Overloaded ActionStateContainer Methods
			/// 
			/// <see cref="ActionStateContainer.GetChecksum"/>
			/// 
			public override int GetChecksum()
			{
				// Only the goal result feeds the checksum; FirstExecute is left out.
				return (int)CallbackResult;
			}
			#endregion Overloaded ActionStateContainer Methods

			#region Interface IGoalCompleteState Methods
			/// <summary>
			/// Callback from the goal to indicate whether the action state should be completed.
			/// </summary>
			/// <param name="goalResult"></param>
			public void OnGoalExiting(Entity<Sim> entity, GoalResult goalResult)
			{
				CallbackResult = goalResult;
			}
			#endregion Interface IGoalCompleteState Methods
		}

		#region Constructors

		public FollowAction(FollowActionProvider actionProvider) : base(actionProvider, false)
		{
		}
		#endregion Constructors

		#region Overloaded ActionBase Methods

		/// <summary>
		/// Get a new state container instance to service this action
		/// </summary>
		/// 
		/// <see cref="ActionBase.OnNewState"/>
		protected sealed override void OnNewState(State state)
		{
			state.CallbackResult = GoalResult.None;
			state.FirstExecute = true;
		}

		protected override ActionResult OnExecute(State state, Entity<Sim> principal, Entity<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			return Execute(state, principal, accessory, dependencies.DelegateService, dependencies.EntityProcess);
		}

		private ActionResult Execute(State state, Entity<Sim> entity, Entity<Sim> targetEntity, DelegatePoolService delegatePool, EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			if (state.FirstExecute)
			{
				// The flag is cleared before the goal is added, so the follow goal is added only
				// once per state.
				state.FirstExecute = false;

				FollowActionOrderExitingDelegate callback = delegatePool.GetDelegate<FollowActionOrderExitingDelegate>();
				callback.Initialize(state);

				var leadTarget = FollowGoal.Reserve(targetEntity, mActionProvider.TargetFollowDistance,
					mActionProvider.MaximumFollowDistance, callback.Execute);
				// The default goal the entity runs meanwhile gives way to the follow, as it gives
				// way to an order that starts.
				GoalsComponent goalsComponent = entity.GetComponent<GoalsComponent>();
				if (goalsComponent != null && goalsComponent.ActiveGoalStack.Count > 0 && GoalsProcessor.GetCurrentGoal(entity) == goalsComponent.DefaultGoal)
				{
					GoalsProcessor.ExitActiveGoalStack(entity, entityProcess);
				}
				GoalsProcessor.AddGoal(entity, leadTarget);
			}
			// Follow never ends on its own; only the goal's exit callback completes it, and any
			// exit result counts as Success.
			if (state.CallbackResult != GoalResult.None)
			{
				return ActionResult.Success;
			}
			return ActionResult.Executing;
		}


		#endregion Overloaded ActionBase Methods
	} // FollowAction
} // Carbon.Simulation
