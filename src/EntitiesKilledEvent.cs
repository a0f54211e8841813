using Carbon.Core.Events;
using Carbon.Core.Pooling;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Memory;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	/// <summary>
	/// Sent when all entities damage is resolved and will die this frame. Used for posting kill messages UI.
	/// </summary>
	public sealed class EntitiesKilledEvent : Carbon.Core.Events.ExternalEvent<EntitiesKilledEvent>
	{
		/// <summary>
		/// Killed entities keyed by entity. Capacity starts at 8 and grows as needed.
		/// </summary>
		public readonly SortedCollection<Entity<Sim>, KillEntityPayload> KilledEntities = new SortedCollection<Entity<Sim>, KillEntityPayload>(8, MemoryTag.Simulation);

		/// <summary>
		/// Copies the pairs into the event's own collection, so the caller's collection can be
		/// reused straight away.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static EntitiesKilledEvent GetEvent(SortedCollection<Entity<Sim>, KillEntityPayload> killedEntities)
		{
			var evt = s_eventPool.GetPooledInstance();
			foreach (var kvp in killedEntities)
			{
				evt.KilledEntities.Add(kvp.Key, kvp.Value);
			}
			return evt;
		}

		/// <summary>
		/// Fills a new pooled instance with the same pairs, so releasing either event leaves the
		/// other intact.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override EntitiesKilledEvent Clone()
		{
			var evt = s_eventPool.GetPooledInstance();
			foreach (var kvp in this.KilledEntities)
			{
				evt.KilledEntities.Add(kvp.Key, kvp.Value);
			}
			return evt;
		}

		/// <summary>
		/// Releases any resources used by this event
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected override void OnEventReleased()
		{
			base.OnEventReleased();
			// Clearing keeps the storage for reuse and stops kills from earlier frames showing up
			// again.
			this.KilledEntities.Clear();
		}
	}
}
