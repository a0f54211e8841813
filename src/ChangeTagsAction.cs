/*
 * Adds tags to the principal and can take them back. The provider's modifications are copied into
 * the pooled state when a state is created. Execute posts one add event with them and records the
 * entity and entity process. Undo posts a remove event with the same list against those recorded
 * values. Undo therefore depends on Execute having run on that same state first.
 */
namespace Carbon.Simulation
{
	using Carbon.Core;
	using Carbon.Core.Collections;
	using Carbon.Core.Entities;
	using Carbon.Simulation.Data;

	public class ChangeTagsAction : PrincipalActionBase<ChangeTagsAction.State, ChangeTagsActionProvider>, IUndoAction
	{
		public class State : ActionStateContainer
		{
			/// <summary>
			/// Filled by OnNewState and emptied on release. The same list object is given to both
			/// the add and the remove event.
			/// </summary>
			public readonly Collection<IdentifiedTagModification> Modifications = new Collection<IdentifiedTagModification>(3);
			public Entity<Sim> ModifiedEntity;
			public EntityProcess<Sim, SimCreationPayload> EntityProcess;

			/// <summary>
			/// The checksum covers only the entity and the number of modifications, not their
			/// contents.
			/// </summary>
			public override int GetChecksum() => Checksum.Combine(ModifiedEntity.GetHashCode(), Modifications.Count);
		}

		protected sealed override void OnNewState(State state)
		{
			if(mActionProvider.Modifications != null)
			{
				for(int i = 0; i < mActionProvider.Modifications.Length; i++)
				{
					var data = new IdentifiedTagModification(mActionProvider.Modifications[i]);
					state.Modifications.Add(data);
				}
			}
		}

		protected sealed override void OnReleaseStateContainer(State state)
		{
			state.Modifications.Clear();
			state.EntityProcess = null;
		}

		public ChangeTagsAction(ChangeTagsActionProvider actionProvider) : base(actionProvider) { }

		protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			state.ModifiedEntity = principal;
			state.EntityProcess = dependencies.EntityProcess;

			if(state.Modifications.Count > 0)
			{
				dependencies.EntityProcess.Post(ApplyTagsModificationEvent.GetEvent(principal, state.Modifications, ModificationOperation.Add));
			}

			return ActionResult.Success;
		}

		void IUndoAction.Undo(ActionStateContainer state)
		{
			var actionState = state as State;

			if(actionState.Modifications.Count > 0)
			{
				actionState.EntityProcess.Post(ApplyTagsModificationEvent.GetEvent(actionState.ModifiedEntity, actionState.Modifications, ModificationOperation.Remove));
			}
		}
	}
}
