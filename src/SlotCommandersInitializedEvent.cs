using System.Collections.Generic;
using Carbon.Core.Collections;
using Carbon.Core.Entities.Players.Commanders;
using Carbon.Core.Memory;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Sent when all commanders have initialized into their respective slots.
	/// </summary>
	public class SlotCommandersInitializedEvent : Carbon.Core.Events.ExternalEvent<SlotCommandersInitializedEvent>
	{
		/// <summary>
		/// Starting capacity of the commander list. The list can grow beyond it.
		/// </summary>
		private const int kInitialSize = 8;

		/// <summary>
		/// All Slot Commanders are initialized and waiting to start for the first frame.
		/// </summary>
		public readonly Carbon.Core.Collections.Collection<CommanderInitializationInfo> SlotInitializedCommanders = new Collection<CommanderInitializationInfo>(kInitialSize, MemoryTag.Simulation);
		public LevelAttributes LevelAttributes;

		/// <summary>
		/// Slot of the local player among the initialized commanders.
		/// </summary>
		public int LocalSlot;

		/// <summary>
		/// Copies the items into the event's own list, so the caller may reuse or clear its
		/// collection afterwards. An empty input gives an empty list.
		/// </summary>
		public static SlotCommandersInitializedEvent GetEvent<TCollection>(TCollection slotInitializedCommanders, LevelAttributes levelAttributes) where TCollection : ICollection<CommanderInitializationInfo>
		{
			var evt = GetNextEvent();
			foreach (var kvp in slotInitializedCommanders)
			{
				evt.SlotInitializedCommanders.Add(kvp);
			}
			evt.LevelAttributes = levelAttributes;
			return evt;
		}

		/// <summary>
		/// Builds an independent copy of the list. Sharing the list would let one release clear the
		/// other's contents.
		/// </summary>
		public override SlotCommandersInitializedEvent Clone()
		{
			var evt = GetNextEvent();
			foreach (var kvp in this.SlotInitializedCommanders)
			{
				evt.SlotInitializedCommanders.Add(kvp);
			}
			evt.LevelAttributes = this.LevelAttributes;
			evt.LocalSlot = this.LocalSlot;
			return evt;
		}

		/// <summary>
		/// Releases any resources used by this event
		/// </summary>
		protected override void OnEventReleased()
		{
			base.OnEventReleased();
			// The list is cleared, not replaced, so its storage is kept with the pooled instance.
			// Without this, items from earlier uses would build up.
			this.SlotInitializedCommanders.Clear();
			this.LevelAttributes = default;
		}
	}
}
