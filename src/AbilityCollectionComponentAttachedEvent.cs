using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Events.Simulation;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
	/// <summary>
	/// This event happens when an ability collection attached to an entity.
	/// </summary>
	public sealed class AbilityCollectionComponentAttachedEvent : Carbon.Core.Events.ExternalEvent<AbilityCollectionComponentAttachedEvent>, Carbon.Core.Events.IComponentAttachedEvent<Carbon.Simulation.Sim>
	{
		#region Extended Pool Methods

		/// <summary>
		/// Creates a cloned copy of this pooled object.
		/// </summary>
		/// <returns>A cloned copy of this pooled object.</returns>
		public override AbilityCollectionComponentAttachedEvent Clone()
		{
			// The clone refers to the same entity; only the event object is new.
			return GetEvent(AttachedToEntity);
		}

		#endregion // Extended Pool Methods

		#region Properties

		#region IComponentAttachedEvent(Of Sim) Implementation

		/// <summary>
		/// The entity that the ability collection component was attached to.
		/// </summary>
		public Carbon.Core.Entities.Entity<Carbon.Simulation.Sim> AttachedToEntity { get; private set; }

		#endregion // IComponentAttachedEvent(Of Sim) Implementation

		#endregion // Properties

		#region Static Methods

		/// <summary>
		/// Gets an event that represents the event that happened when a ability collection component is attached to an entity.
		/// </summary>
		/// <param name="attachedToEntity">The entity that the ability collection component was attached to.</param>
		/// <returns>An event that represents the event that happened when an ability collection component is attached to an entity.</returns>
		public static AbilityCollectionComponentAttachedEvent GetEvent(Carbon.Core.Entities.Entity<Carbon.Simulation.Sim> attachedToEntity)
		{
			AbilityCollectionComponentAttachedEvent theEvent = AbilityCollectionComponentAttachedEvent.GetEvent();
			// Set on each fetch because pooled instances come back with the property nulled.
			theEvent.AttachedToEntity = attachedToEntity;

			return theEvent;
		}

		#endregion // Static Methods

		#region Event Handling Methods

		/// <summary>
		/// Called when the event is released.
		/// </summary>
		protected override void OnEventReleased()
		{
			// Cleared on release so the pool does not hold the entity alive.
			AttachedToEntity = null;
		}

		#endregion // Event Handling Methods
	} // AbilityCollectionComponentAttachedEvent
} // Carbon.Simulation
