/*
 * Pooled external event describing a capture through five values: the capturing entity, the
 * capturable entity, the owner and name of the trigger volume, and a modification operation.
 * GetEvent sets all five, Clone reserves a new event from them, and release resets them.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public sealed class EntitiesCapturedEvent : ExternalEvent<EntitiesCapturedEvent>
	{
		public Entity<Sim> CapturingEntity { get; private set; }

		public Entity<Sim> TriggerVolumeOwner { get; private set; }

		public Entity<Sim> CapturableEntity { get; private set; }

		public string TriggerVolumeName { get; private set; }

		public ModificationOperation Operation { get; private set; }

		static EntitiesCapturedEvent()
		{
			InitializePool(50);
		}

		public override EntitiesCapturedEvent Clone()
		{
			return GetEvent(CapturingEntity, TriggerVolumeOwner, CapturableEntity, TriggerVolumeName, Operation);
		}

		[System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
		public EntitiesCapturedEvent()
		{ }

		public static EntitiesCapturedEvent GetEvent(Entity<Sim> capturingEntity, Entity<Sim> triggerVolumeOwner,
			Entity<Sim> capturableEntity, string triggerVolumeName, ModificationOperation operation)
		{
			var ev = Reserve();

			ev.CapturingEntity = capturingEntity;
			ev.TriggerVolumeOwner = triggerVolumeOwner;
			ev.CapturableEntity = capturableEntity;
			ev.TriggerVolumeName = triggerVolumeName;
			ev.Operation = operation;

			return ev;
		}

		protected override void OnEventReleased()
		{
			CapturingEntity = Entity<Sim>.None;
			CapturableEntity = Entity<Sim>.None;
			TriggerVolumeOwner = Entity<Sim>.None;
			// Release leaves the name as an empty string rather than null, and the operation at
			// its zero value.
			TriggerVolumeName = string.Empty;
			Operation = 0;
		}
	}
}
