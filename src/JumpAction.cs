using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Action used to make an entity jump towards an accessory target.
	/// </summary>
	public class JumpAction : AccessoryActionBase<JumpAction.State, JumpActionProvider>
	{
		/// <summary>
		/// State container for the action.
		/// </summary>
		public class State : ActionStateContainer, IAbilityOrderCompletionState
		{
			#region Members
			public Entity<Sim> Principal;
			/// <summary>
			/// A None principal marks the first run, so the jump request is posted only once per
			/// state.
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
				return Principal.GetHashCode();
			}

			#endregion Overloaded ActionStateContainer Methods

			public ActionResult IsActionComplete()
			{
				// Completion is judged by the jump component being gone; if it was never added,
				// the next check succeeds at once.
				if (!Principal.HasComponent(JumpComponent.ComponentID))
				{
					return ActionResult.Success;
				}
				return ActionResult.Executing;
			}

		} // State

		#region Constructors

		public JumpAction(JumpActionProvider actionProvider) : base(actionProvider, false)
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
		}

		protected override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			if (state.FirstExecute)
			{
				state.Principal = principal;
				// The jump itself is handled by whoever receives this event; this action only
				// waits.
				var jumpEvent = JumpRequestEvent.GetEvent(principal, mActionProvider, accessory);
				dependencies.EntityProcess.Post(jumpEvent);
				return ActionResult.Executing;
			}
			return state.IsActionComplete();
		}
		#endregion Overloaded ActionBase Methods
	} // JumpAction
} // Carbon.Simulation
