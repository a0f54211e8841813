using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Occurs when an ability is removed from an <see cref="AbilityCollection"/> component.
	/// </summary>
	public sealed class AbilityRemovedEvent : Carbon.Core.Events.ExternalEvent<AbilityRemovedEvent>
	{
		#region Extended Pool Methods

		/// <summary>
		/// Creates a cloned copy of this pooled object
		/// </summary>
		/// <returns>A cloned copy of this pooled object</returns>
		public override AbilityRemovedEvent Clone()
		{
			// Clone takes a new pooled event and copies the references into it; the caster and
			// ability objects themselves are shared, not duplicated.
			AbilityRemovedEvent cloneOfAbilityRemovedEvent = AbilityRemovedEvent.GetEvent(CasterEntity, Ability);
			return cloneOfAbilityRemovedEvent;
		}

		#endregion // Extended Pool Methods

		#region Properties

		/// <summary>
		/// The caster for which the ability is removed.
		/// </summary>
		public Carbon.Core.Entities.Entity<Carbon.Simulation.Sim> CasterEntity { get; private set; }

		/// <summary>
		/// The ability that was removed.
		/// </summary>
		public Carbon.Simulation.Data.AbilityAttributes Ability { get; private set; } = null;

		#endregion // Properties

		#region Static Methods

		/// Gets an event that represents the event that happened when an ability is removed from an <see cref="AbilityCollection"/> component.
		/// @param casterEntity The caster for which the ability was removed.
		/// @param ability The ability that was removed.
		/// @return An event that represents the event that happened when an ability is removed from an <see cref="AbilityCollection"/> component.
		public static AbilityRemovedEvent GetEvent(Carbon.Core.Entities.Entity<Carbon.Simulation.Sim> casterEntity, Carbon.Simulation.Data.AbilityAttributes ability)
		{
			// The parameterless GetEvent supplies a pooled instance, and both properties are set
			// on every fetch so no values linger from a previous use.
			AbilityRemovedEvent theEvent = AbilityRemovedEvent.GetEvent();
			theEvent.CasterEntity = casterEntity;
			theEvent.Ability = ability;

			return theEvent;
		}

		#endregion // Static Methods

		#region Event Handling Methods

		/// <summary>
		/// Called when the event is released.
		/// </summary>
		protected override void OnEventReleased()
		{
			// References are cleared on release so a pooled event holds no entity or ability
			// alive.
			CasterEntity = null;
			this.Ability = null;
		}

		#endregion // Event Handling Methods
	} // AbilityRemovedEvent
} // Carbon.Simulation
