/*
 * Reference-counted silencing. Each execution adds a silence component to the principal if it has
 * none and increments its stack count. It also records the entity in state, so undo decrements
 * that same entity and drops the component once the count falls to zero or below.
 */
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public class SilenceEntityAction : PrincipalActionBase<SilenceEntityAction.State, SilenceEntityActionProvider>, IUndoAction
	{
		public class State : ActionStateContainer
		{
			public Entity<Sim> ModifiedEntity;

			public override int GetChecksum()
			{
				return ModifiedEntity.GetHashCode();
			}
		}

		protected sealed override void OnReleaseStateContainer(State state)
		{
			state.ModifiedEntity = Entity<Sim>.None;
		}

		public SilenceEntityAction(SilenceEntityActionProvider actionProvider) : base(actionProvider)
		{ 
		}

		protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			state.ModifiedEntity = principal;
			SilenceEntity(principal);

			return ActionResult.Success;
		}

		#region IUndoAction Implementation
		void IUndoAction.Undo(ActionStateContainer state)
		{
			UnsilenceEntity((state as State).ModifiedEntity);
		}
		#endregion

		private static void SilenceEntity(Entity<Sim> entity)
		{
			var silence = entity.GetComponent(SilenceComponent.ComponentID);
			if (silence == null)
			{
				silence = SilenceComponent.Reserve();
				entity.AddComponent(SilenceComponent.ComponentID, silence);
			}

			++silence.Stacks;
		}

		private static void UnsilenceEntity(Entity<Sim> entity)
		{
			SilenceComponent silence = entity.GetComponent(SilenceComponent.ComponentID);

			silence.Stacks -= 1;
			// If a new component starts at 0, two silences give 2. One undo leaves 1 and keeps the
			// component, and the second reaches 0 and removes it.
			if (silence.Stacks <= 0)
			{
				entity.RemoveComponent(SilenceComponent.ComponentID);
			}
		}
	}
}
