using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Carbon.Simulation.Delegates;

namespace Carbon.Simulation
{
	/// <summary>
	/// Action used to make an entity command attack on an accessory entity.
	/// Can be executed with same entity as principal and accessory
	/// </summary>
	public sealed class AttackGroundAction : AccessoryActionBase<AttackGroundAction.State, AttackGroundActionProvider>
	{

		/// <summary>
		/// State container for the action.
		/// </summary>
		public class State : ActionStateContainer, IAbilityOrderCompletionState
		{
			#region Members
			public Entity<Sim> Principal;
			public Target<Sim> Accessory;
			public GoalResult CallbackResult;
			/// <summary>
			/// A None principal marks the first run; OnNewState sets it to None and the first
			/// execute assigns it.
			/// </summary>
			public bool FirstExecute { get { return Principal == Entity<Sim>.None; } }
			#endregion Members

			#region Construction

			#endregion Construction

			#region Overloaded ActionStateContainer Methods
			/// 
			/// <see cref="ActionStateContainer.GetChecksum"/>
			/// 
			public override int GetChecksum()
			{
				// The checksum covers principal, target and goal result, so divergence in any of
				// them shows up in state comparison.
				return Checksum.Combine(Principal.GetHashCode(), Accessory.GetHashCode(), (int)CallbackResult);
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

			public ActionResult IsActionComplete()
			{
				// Any result the goal reported on exit, success or failure, ends the action as
				// Success.
				if (CallbackResult != GoalResult.None)
					return ActionResult.Success;

				// Without a callback yet, ask the attack goal directly whether it finished against
				// the stored target.
				if (!AttackGoal.DidEntityCompleteAttackGoal(Principal, Accessory))
				{
					return ActionResult.Executing;
				}

				return ActionResult.Success;
			}

		} // State

		#region Constructors

		public AttackGroundAction(AttackGroundActionProvider actionProvider) : base(actionProvider, false)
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
			state.Principal = Entity<Sim>.None;
			state.Accessory = Target<Sim>.None;
			state.CallbackResult = GoalResult.None;
		}

		protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			if (state.FirstExecute)
			{
				// A target with no valid 2D position fails before any state is written, so a later
				// call still counts as a first run.
				if (!accessory.TryGetValidTargetPosition2(out Vector2 attackPos))
				{
					return ActionResult.Failure;
				}

				var grid = dependencies.GameMap.GetLayer<HeightGridLayer>();
				// The attack point is lifted to terrain height from the height grid, so the goal
				// aims at the ground surface.
				var attackTarget = Target<Sim>.Create(grid.GetPositionWithHeight(dependencies.GameMap.GridRect, attackPos));

				state.Principal = principal;
				state.Accessory = attackTarget;

				AttackGroundActionOrderExitingDelegate orderExitingDelegate = dependencies.DelegateService.GetDelegate<AttackGroundActionOrderExitingDelegate>();
				// The delegate is bound to this state so the goal's exit writes CallbackResult
				// here.
				orderExitingDelegate.Initialize(state);

				var goal = AttackGoal.Reserve(attackTarget, StickyTargetingPolicy.AtAnyRange, orderExitingDelegate.Execute);
				GoalsProcessor.AddGoal(principal, goal);

				return ActionResult.Executing;
			}
			return state.IsActionComplete();
		}
		#endregion Overloaded ActionBase Methods
	} // AttackGroundAction
} // Carbon.Simulation
