using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Abilities and DisabledAbilities map each activation map to the members assigned to it.
	/// Release resets every field, so a reused pooled group carries nothing over.
	/// </summary>
	public sealed class AIGroupComponent<TEntity> : PooledComponentBase<TEntity, AIGroupComponent<TEntity>> where TEntity : EntityType
	{
		public readonly Collection<Entity<TEntity>> Members;
		
		public readonly SortedCollection<AIGroupAbilityActivationMap, Collection<Entity<TEntity>>> Abilities;
	
		public readonly SortedCollection<AIGroupAbilityActivationMap, Collection<Entity<TEntity>>> DisabledAbilities;

		public AIGroupType Type;
	
		public Entity<TEntity> Commander;
	
		public Target<TEntity> MoveTarget;
	
		public Target<TEntity> AttackTarget;

		public AIGroupComponent()
		{
			this.Members = new Collection<Entity<TEntity>>();
			this.Abilities = new SortedCollection<AIGroupAbilityActivationMap, Collection<Entity<TEntity>>>();
			this.DisabledAbilities = new SortedCollection<AIGroupAbilityActivationMap, Collection<Entity<TEntity>>>();
		}

		protected override void OnPoolObjectReleased()
		{
			this.Members.Clear();
			this.Abilities.Clear();
			this.DisabledAbilities.Clear();
			this.Type = AIGroupType.None;
			this.Commander = Entity<TEntity>.Null;
			this.MoveTarget = Target<TEntity>.None;
			this.AttackTarget = Target<TEntity>.None;
		}
	}
}
