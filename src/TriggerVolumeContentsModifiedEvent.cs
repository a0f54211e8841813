/*
 * Defines a synchronous event that reports one entity entering or leaving another entity's trigger
 * volume. Instances come from a pool. GetEvent reserves one and fills every property, and
 * OnEventReleased resets them, so a reused instance carries no values from its last use.
 */
using System;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	/// <summary>
	/// Triggered when an entity moves either into (Entering) or out of (Exiting) an
	/// entity's TriggerVolumeComponent
	/// </summary>
	public sealed class TriggerVolumeContentsModifiedEvent : SynchronousEvent<TriggerVolumeContentsModifiedEvent>
	{
		public enum TriggerVolumeChangeType
		{
			Entering,
			Exiting
		}
		
		public Entity<Sim> TriggerVolumeEntity { get; private set; }
		public string TriggerVolumeName { get; private set; }
		public Entity<Sim> TriggeringEntity { get; private set; }
		/// <summary>
		/// Entering is also the value restored on release, so a reset instance reads as Entering.
		/// </summary>
		public TriggerVolumeChangeType TriggeringChange { get; private set; }

		/// <summary>
		/// Used by the object pool; do not call directly
		/// </summary>
		[Obsolete( "Parameterless constructor required for pooling; not intended for use from code." )]
		public TriggerVolumeContentsModifiedEvent() { }
		
		/// <summary>
		/// Always call this instead of the constructor; it takes an instance from the pool and sets
		/// all four properties.
		/// </summary>
		public static TriggerVolumeContentsModifiedEvent GetEvent( Entity<Sim> triggerVolumeEntity, string triggerVolumeName, Entity<Sim> triggeringEntity, TriggerVolumeChangeType triggeringChange )
		{
			TriggerVolumeContentsModifiedEvent triggerVolumeContentsModified = Reserve();
			
			triggerVolumeContentsModified.TriggerVolumeEntity = triggerVolumeEntity;
			triggerVolumeContentsModified.TriggerVolumeName = triggerVolumeName;
			triggerVolumeContentsModified.TriggeringEntity = triggeringEntity;
			triggerVolumeContentsModified.TriggeringChange = triggeringChange;

			return triggerVolumeContentsModified;
		}
		
		protected override void OnEventReleased()
		{
			TriggerVolumeEntity = Entity<Sim>.None;
			// The name is reset to an empty string rather than null.
			TriggerVolumeName = string.Empty;
			TriggeringEntity = Entity<Sim>.None;
			TriggeringChange = TriggerVolumeChangeType.Entering;
		}
	}
}
