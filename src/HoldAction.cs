using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// HoldAction causes an Entity to stop all internal movement logic and hold its position until interrupted
	/// </summary>
	public sealed class HoldAction : PrincipalActionBase<HoldAction.State, HoldActionProvider>
	{
		/// <summary>
		/// Hold action only requires that the principle be stored. Shouldn't be reexecuted nor need the stored Action
		/// </summary>
		public sealed class State : ActionStateContainer
		{
			#region Members
			public Entity<Sim> Entity;
			#endregion Members

			#region Construction

			#endregion Construction

			#region Overloaded ActionStateContainer Methods
			/// 
			/// <see cref="ActionStateContainer.GetChecksum"/>
			/// 
			public override int GetChecksum()
			{
				return Entity.GetHashCode();
			}
			#endregion Overloaded ActionStateContainer Methods

			public bool IsInitialized { get { return Entity != Entity<Sim>.None; } }
		} // HoldAction.State

		#region Constructors

		public HoldAction(HoldActionProvider actionProvider) : base(actionProvider)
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
			state.Entity = Entity<Sim>.None;
		}

		protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			return Execute(state, principal, dependencies.EntityProcess);
		}
		#endregion Overloaded ActionBase Methods

		#region Static Methods


		/// <summary>
		/// Execute the logic for this action.
		/// </summary>
		public static ActionResult Execute(State state, Entity<Sim> principal, EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			// Hold needs both movement state and goals; without either it fails before any state
			// is stored.
			if (!principal.HasComponent(MovementStateComponent.ComponentID) ||
				!principal.HasComponent(GoalsComponent.ComponentID))
			{
				return ActionResult.Failure;
			}

			// Initial condition
			if (!state.IsInitialized)
			{
				state.Entity = principal;
				// The active goal stack is exited before the hold goal is added, so hold replaces
				// the current orders instead of queuing behind them.
				GoalsProcessor.ExitActiveGoalStack(principal, entityProcess);
				GoalsProcessor.AddGoal(principal, HoldGoal.Instance);
				return ActionResult.Executing;
			}

			// Otherwise make sure the goal is cleared
			GoalsComponent goalComponent = principal.GetComponent<GoalsComponent>(GoalsComponent.ComponentID);
			// After the first run, the action stays Executing until the hold goal is cleared from
			// the goal component (neither active nor pending), which is when hold ends.
			if (goalComponent.ActiveGoalStack.Contains(HoldGoal.Instance) || goalComponent.PendingGoalQueue.Contains(HoldGoal.Instance))
			{
				return ActionResult.Executing;
			}

			return ActionResult.Success;
		}
		#endregion Static Methods

	} // HoldAction
} // Carbon.Simulation
