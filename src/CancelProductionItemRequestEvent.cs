/*
 * Pooled synchronous event carrying a producer, an item ID and a tag; GetEvent fills a pooled
 * instance and release resets all three.
 */
using Carbon.Logging;
using Carbon.Simulation.Data;

using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public sealed class CancelProductionItemRequestEvent : SynchronousEvent<CancelProductionItemRequestEvent>
	{
		public Entity<Sim> Producer { get; private set; }
		public int ItemID { get; private set; }
		public Tag Tag { get; private set; }

		public static CancelProductionItemRequestEvent GetEvent( Entity<Sim> producer, int itemID, Tag tag )
		{
			var ev = TakeFromPool();
			// When the pool yields null, GetEvent returns null without setting anything, so
			// callers must check the result.
			if( ev == null ) return null;

			ev.Producer = producer;
			ev.ItemID   = itemID;
			ev.Tag      = tag;

			return ev;
		}

		protected override void OnEventReleased()
		{
			Producer = null;
			ItemID   = -1;
			Tag      = null;
		}
	}
}
