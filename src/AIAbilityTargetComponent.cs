/*
 * Pooled component holding a list of caster-and-ability payloads and a list of found targets;
 * returning it to the pool empties the payload list.
 */
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Pairs a caster with ability attributes; both fields are readonly and set only by the
	/// constructor.
	/// </summary>
	public struct AIAbilityTargetPayload
	{
		public readonly Entity<Sim> Caster;
		
		public readonly AbilityAttributes Ability;

		public AIAbilityTargetPayload(Entity<Sim> caster, AbilityAttributes abilityAttributes)
		{
			this.Caster = caster;
			this.Ability = abilityAttributes;
		}
	}
	
	public class AIAbilityTargetComponent : PooledComponentBase<Sim, AIAbilityTargetComponent>
	{
		public Collection<AIAbilityTargetPayload> Abilities;

		/// <summary>
		/// The targets the entity's target finders found this frame.
		/// </summary>
		public readonly Collection<Target<Sim>> Targets = new Collection<Target<Sim>>();

		protected override void OnPoolObjectReleased()
		{
			this.Abilities.Clear();
		}
	}
}
