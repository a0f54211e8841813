/*
 * A synchronous event reporting that an entity entered or left a named trigger volume on another
 * entity. GetEvent fills a reserved instance, and release resets it to no entities, an empty name
 * and Entering.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public sealed class TriggerVolumeContentsModified : SynchronousEvent<TriggerVolumeContentsModified>
	{
		/// <summary>
		/// Exported to Lua as the TriggerVolumeContentsModifiedChangeType table, with Entering as 0
		/// and Exiting as 1.
		/// </summary>
		public enum TriggerVolumeChangeType
		{
			Entering,
			Exiting,
		}

		public Entity<Sim> TriggerVolumeEntity { get; private set; }
		public string TriggerVolumeName { get; private set; }
		public Entity<Sim> TriggeringEntity { get; private set; }
		public TriggerVolumeChangeType TriggeringChange { get; private set; }

		public static TriggerVolumeContentsModified GetEvent(Entity<Sim> triggerVolumeEntity, string triggerVolumeName, Entity<Sim> triggeringEntity, TriggerVolumeChangeType triggeringChange)
		{
			var ev = Reserve();
			ev.TriggerVolumeEntity = triggerVolumeEntity;
			ev.TriggerVolumeName = triggerVolumeName;
			ev.TriggeringEntity = triggeringEntity;
			ev.TriggeringChange = triggeringChange;
			return ev;
		}

		protected override void OnEventReleased()
		{
			TriggerVolumeEntity = Entity<Sim>.None;
			TriggerVolumeName = string.Empty;
			TriggeringEntity = Entity<Sim>.None;
			// Entering is the enum's zero value, so the reset matches a new instance.
			TriggeringChange = TriggerVolumeChangeType.Entering;
		}
	}
}
