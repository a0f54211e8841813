/*
 * External event giving a producer, a queue tag and each item ID's elapsed time; GetEvent fills a
 * pooled instance, copying the given dictionary entry by entry so the event owns its entries.
 */
using System.Collections.Generic;
using Carbon.Logging;
using Carbon.Simulation.Data;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
	public sealed class ProductionProgressUpdatedEvent : ExternalEvent<ProductionProgressUpdatedEvent>
	{
		public Entity<Sim> Producer { get; private set; }
		public Tag QueueTag { get; private set; }
		public readonly Dictionary<int, Real> ItemIDToElapsedTime;

		static ProductionProgressUpdatedEvent() {}

		private ProductionProgressUpdatedEvent() 
		{
			// Sized up front for the items one queue is expected to hold, so filling it seldom
			// reallocates.
			ItemIDToElapsedTime = new Dictionary<int, Real>( ProductionQueue.kExpectedQueueSize );
		}

		/// <summary>
		/// The clone is another pooled event with its own copy of the entries, and is null if the
		/// pool yields none.
		/// </summary>
		public override ProductionProgressUpdatedEvent Clone()
		{
			return GetEvent( Producer, QueueTag, ItemIDToElapsedTime );
		}

		public static ProductionProgressUpdatedEvent GetEvent( Entity<Sim> producer, Tag queueTag, Dictionary<int, Real> itemIDToElapsedTime )
		{
			var ev = TakeFromPool();
			if( ev == null ) return null;

			ev.Producer    = producer;
			ev.QueueTag    = queueTag;

			// A pooled instance may still hold earlier entries, so they are cleared before
			// copying.
			ev.ItemIDToElapsedTime.Clear();
			foreach( var itemProgressEntry in itemIDToElapsedTime )
				ev.ItemIDToElapsedTime.Add( itemProgressEntry.Key, itemProgressEntry.Value );

			return ev;
		}

		protected override void OnEventReleased()
		{
			Producer    = null;
			QueueTag    = null;
			ItemIDToElapsedTime.Clear();
		}
	}
}
