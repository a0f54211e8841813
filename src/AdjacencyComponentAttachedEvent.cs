using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Events.Simulation;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
	/// <summary>
	/// This event happens when an adjacency component attaches to an entity.
	/// </summary>
	/// <typeparam name="TEntity">The entity type.</typeparam>
	public sealed class AdjacencyComponentAttachedEvent<TEntity> : Carbon.Core.Events.ExternalEvent<AdjacencyComponentAttachedEvent<TEntity>>, Carbon.Core.Events.IComponentAttachedEvent<TEntity> where TEntity : Carbon.Core.Entities.EntityType
	{
		#region Extended Pool Methods

		/// <summary>
		/// Creates a cloned copy of this pooled object.
		/// </summary>
		/// <returns>A cloned copy of this pooled object.</returns>
		public override AdjacencyComponentAttachedEvent<TEntity> Clone()
		{
			// The clone refers to the same entity and draws a fresh pooled event.
			return GetEvent(AttachedToEntity);
		}

		#endregion // Extended Pool Methods

		#region Properties

		#region IComponentAttachedEvent(Of TEntity) Implementation

		/// <summary>
		/// The entity that the adjacency component was attached to.
		/// </summary>
		public Carbon.Core.Entities.Entity<TEntity> AttachedToEntity { get; private set; }

		#endregion // IComponentAttachedEvent(Of TEntity) Implementation

		#endregion // Properties

		#region Static Methods

		/// <summary>
		/// Gets an event that represents the event that happened when an adjacency component is attached to an entity.
		/// </summary>
		/// <param name="attachedToEntity">The entity that the adjacency component was attached to.</param>
		/// <returns>An event that represents the event that happened when an adjacency component is attached to an entity.</returns>
		public static AdjacencyComponentAttachedEvent<TEntity> GetEvent(Carbon.Core.Entities.Entity<TEntity> attachedToEntity)
		{
			AdjacencyComponentAttachedEvent<TEntity> theEvent = AdjacencyComponentAttachedEvent<TEntity>.GetEvent();
			// Set on each fetch, since release nulls it.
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
			// Cleared so pooled events hold no entity references.
			AttachedToEntity = null;
		}

		#endregion // Event Handling Methods
	} // AdjacencyComponentAttachedEvent<TEntity>
} // Carbon.Simulation
