/*
 * Checks an entity's buffed immunity attributes to decide whether it resists a status effect or an
 * ability. Each category has its own flag, and IDs in a shared exceptions set are exempt.
 */
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation {
	public static class ImmunityHelper<TEntity> where TEntity : EntityType {
		public static bool IsImmuneToStatusEffect (Entity<TEntity> entity, StatusEffectAttributes statusEffect) {
			var immunity = BuffableHelper.GetBuffedElement<ImmunityAttributes, TEntity>(entity);
			// No immunity attributes means not immune. If the entity is immune to status effects
			// but this effect's ID is in ExceptionsHash, the result is false.
			return immunity != null &&
				immunity.IsImmuneToStatusEffects &&
				!immunity.ExceptionsHash.Contains(statusEffect.ID);
		}

		public static bool IsImmuneToAbility (Entity<TEntity> entity, AbilityAttributes ability) {
			var immunity = BuffableHelper.GetBuffedElement<ImmunityAttributes, TEntity>(entity);
			return immunity != null &&
				immunity.IsImmuneToAbilities &&
				!immunity.ExceptionsHash.Contains(ability.ID);
		}
	}
}
