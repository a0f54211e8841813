/*
 * Carries a weapon entity and its target as one record in a pooled synchronous event. GetEvent
 * builds the record on a pooled instance, and OnEventReleased resets it to default before reuse.
 * The record's fields are readonly, so it is replaced whole rather than edited.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
	public struct WeaponFiredShotEventRecord
	{
		public readonly Entity<Sim> WeaponEntity;

		/// <summary>
		/// The Target of the weapon
		/// </summary>
		public readonly Target<Sim> Target;

		public WeaponFiredShotEventRecord(Entity<Sim> weaponEntity, Target<Sim> target)
		{
			this.WeaponEntity = weaponEntity;
			this.Target = target;
		}
	}

	public class WeaponFiredShotEvent : SynchronousEvent<WeaponFiredShotEvent>
	{
		public WeaponFiredShotEventRecord Record { get; private set; }

		public static WeaponFiredShotEvent GetEvent(Entity<Sim> weaponEntity, Target<Sim> target)
		{
			var evt = s_eventPool.GetPooledInstance();
			evt.Record = new WeaponFiredShotEventRecord(weaponEntity, target);
			return evt;
		}

		protected override void OnEventReleased()
		{
			base.OnEventReleased();
			this.Record = default;
		}
	}
}
