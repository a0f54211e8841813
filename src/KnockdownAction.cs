/*
 * Knocks the principal to the ground. It rejects entities with a 3D mover or without a height
 * component. It then switches collision to the ground layer and sets a custom height tier offset
 * of zero. The state keeps the entity and its earlier layer so Undo can clear the offset and
 * restore the layer, which Undo skips for a dead entity.
 */
namespace Carbon.Simulation
{
	using Carbon.Core;
	using Carbon.Core.Entities;
	using Carbon.Simulation.Data;

	public class KnockdownAction : PrincipalActionBase<KnockdownAction.State, KnockdownActionProvider>, IUndoAction
	{
		public class State : ActionStateContainer
		{
			public Entity<Sim> ModifiedEntity;
			public RTSCollisionLayer OriginalCollisionLayer;

			/// <summary>
			/// Including the original layer means two states for the same entity, knocked down from
			/// different layers, give different checksums.
			/// </summary>
			public override int GetChecksum() => Checksum.Combine(ModifiedEntity.GetHashCode(), (int)OriginalCollisionLayer);
		}

		protected sealed override void OnNewState(State state)
		{
			state.ModifiedEntity = Entity<Sim>.None;
		}

		public KnockdownAction(KnockdownActionProvider actionProvider) : base(actionProvider) { }

		protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			if (EntityExtensions.HasComponent<Sim, Mover3DComponent>(principal, Mover3DComponent.ComponentID))
			{
				return ActionResult.Failure;
			}

			var heightComponent = EntityExtensions.GetComponent<Sim, HeightComponent>(principal, HeightComponent.ComponentID);
			if(heightComponent is null)
			{
				return ActionResult.Failure;
			}

			state.ModifiedEntity = principal;
			// An entity without a collision component is left alone here and in Undo, so
			// OriginalCollisionLayer is never set for it.
			ChangeAndStoreCollisionLayer(principal, state);

			heightComponent.SetCustomHeightTierOffset(0);

			return ActionResult.Success;
		}

		private static void ChangeAndStoreCollisionLayer(Entity<Sim> principal, State state)
		{
			var collisionComponent = EntityExtensions.GetComponent<Sim, RTSCollision>(principal, RTSCollision.ComponentID);
			if(collisionComponent != null)
			{
				state.OriginalCollisionLayer = collisionComponent.ActiveCollisionLayer;
				collisionComponent.ActiveCollisionLayer = RTSCollisionLayer.Ground;
			}
		}

		private static void RestoreCollisionLayer(State moveToGroundActionState)
		{
			var collisionComponent = EntityExtensions.GetComponent<Sim, RTSCollision>(moveToGroundActionState.ModifiedEntity, RTSCollision.ComponentID);
			if(collisionComponent != null)
			{
				collisionComponent.ActiveCollisionLayer = moveToGroundActionState.OriginalCollisionLayer;
			}
		}

		void IUndoAction.Undo(ActionStateContainer state)
		{
			var actionState = state as State;
			var modifiedEntity = actionState.ModifiedEntity;

			if (!EntityLifetimeHelper.IsEntityDead(modifiedEntity))
			{
				// The height component was confirmed present during Execute. Height is undone
				// before the collision layer.
				EntityExtensions.GetComponent<Sim, HeightComponent>(modifiedEntity, HeightComponent.ComponentID).RemoveCustomHeightTierOffset();
				RestoreCollisionLayer(actionState);
			}
		}
	}
}
