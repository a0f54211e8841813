/*
 * Makes the principal immobile through a stack-counted component, so several sources can overlap.
 * Each execution adds a stack, creating the pooled component on first use. Undo removes one stack
 * and removes the component when the count reaches zero. The state records only which entity to
 * undo.
 */
namespace Carbon.Simulation
{
	using Carbon.Core;
	using Carbon.Core.Entities;
	using Carbon.Simulation.Data;

	public class ImmobilizeEntityAction : PrincipalActionBase<ImmobilizeEntityAction.State, ImmobilizeEntityActionProvider>, IUndoAction
	{
		public class State : ActionStateContainer
		{
			public Entity<Sim> ModifiedEntity;

			public override int GetChecksum() => ModifiedEntity.GetHashCode();
		}

		public ImmobilizeEntityAction(ImmobilizeEntityActionProvider actionProvider) : base(actionProvider) { }

		protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			state.ModifiedEntity = principal;
			ImmobilizeEntity(principal);

			return ActionResult.Success;
		}

		public void Undo(ActionStateContainer state) => RemobilizeEntity((state as State).ModifiedEntity);

		private static void ImmobilizeEntity(Entity<Sim> entity)
		{
			var immobileComponent = EntityExtensions.GetComponent<Sim, ImmobileComponent>(entity, ImmobileComponent.ComponentID);

			if(immobileComponent is null)
			{
				immobileComponent = PooledComponentBase<Sim, ImmobileComponent>.Reserve();
				EntityExtensions.AddComponent<Sim, ImmobileComponent>(entity, ImmobileComponent.ComponentID, immobileComponent);
			}

			// Example: two actions immobilize the same entity, so Stacks becomes 2; one Undo
			// leaves 1 and the entity stays immobile.
			immobileComponent.Stacks++;
		}

		private static void RemobilizeEntity(Entity<Sim> entity)
		{
			var immobileComponent = EntityExtensions.GetComponent<Sim, ImmobileComponent>(entity, ImmobileComponent.ComponentID);

			immobileComponent.Stacks--;

			// Uses <= so that a count below zero still removes the component.
			if(immobileComponent.Stacks <= 0)
			{
				EntityExtensions.RemoveComponent<Sim, ImmobileComponent>(entity, ImmobileComponent.ComponentID);
			}
		}
	}
}
