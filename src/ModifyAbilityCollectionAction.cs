/*
 * Adds or removes an ability on the principal by posting a ModifyAbilityCollectionRequestEvent,
 * and supports undo. OnExecute records the entity and the event broadcaster in the state, so Undo
 * can later post the same request with the opposite operation. OnReleaseStateContainer clears
 * both.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Action used to Add/Remove a AbilityObjectBase to/from the EntityAbilities.
	/// </summary>
	public sealed class ModifyAbilityCollectionAction : PrincipalActionBase<ModifyAbilityCollectionAction.State, ModifyAbilityCollectionActionProvider>, IUndoAction
	{
		public class State : ActionStateContainer
		{
			#region Members
			public Entity<Sim> ModifiedEntity;
			public IEventBroadcaster EventBroadcaster;
			#endregion Members

			#region Construction

			#endregion Construction

			#region Overloaded ActionStateContainer Methods
			/// 
			/// <see cref="ActionStateContainer.GetChecksum"/>
			/// 
			public override int GetChecksum()
			{
				// The checksum covers only the modified entity; the broadcaster is not part of it.
				return ModifiedEntity.GetHashCode();
            }
			#endregion Overloaded ActionStateContainer Methods
		}

		#region Constructors

		public ModifyAbilityCollectionAction(ModifyAbilityCollectionActionProvider actionProvider) : base(actionProvider)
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
		}

		protected sealed override void OnReleaseStateContainer(State state)
		{
			state.ModifiedEntity = Entity<Sim>.None;
			state.EventBroadcaster = null;
		}

		protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			var abilityObject = (AbilityObjectBase)mActionProvider.Ability;
			var operation = mActionProvider.Operation;

			// These are stored before posting because Undo receives only the state container and
			// must reach the same entity and broadcaster.
			state.ModifiedEntity = principal;
			state.EventBroadcaster = dependencies.EntityProcess;

			dependencies.EntityProcess.Post(ModifyAbilityCollectionRequestEvent.GetEvent(principal, abilityObject, operation));

			// Success is returned once the request is posted; the collection change itself happens
			// where the event is handled.
			return ActionResult.Success;
		}
		#endregion Overloaded ActionBase Methods

		void IUndoAction.Undo(ActionStateContainer state)
		{
			State modState = (State)state;
			var entity = modState.ModifiedEntity;
			var abilityObject = (AbilityObjectBase)mActionProvider.Ability;
			// Undo needs OnExecute to have run on this state. It reuses the provider's ability and
			// inverts the provider's operation through GetOpposite.
			var operation = mActionProvider.Operation.GetOpposite();
			modState.EventBroadcaster.Post(ModifyAbilityCollectionRequestEvent.GetEvent(entity, abilityObject, operation));
		}
	} // ModifyAbilityCollectionAction
} // Carbon.Simulation
