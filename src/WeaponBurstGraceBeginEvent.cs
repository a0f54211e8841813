/*
 * Pooled synchronous event that marks the start of a weapon burst's grace period for one weapon
 * entity. Instances come from GetEvent and are cleared on release for reuse.
 */
namespace Carbon.Simulation
{
	using Carbon.Core.Entities;
	using Carbon.Core.Events;
	using Carbon.Core.ObjectPooling;
	using Carbon.Core.Profiling;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Sent by WeaponSequenceHandler, meant to be caught be WeaponAnimationComponentController to trigger start animations.
	/// </summary>
	public class WeaponBurstGraceBeginEvent : SynchronousEvent<WeaponBurstGraceBeginEvent>
	{
		private Entity<Sim> mWeaponEntity;

		public Entity<Sim> WeaponEntity
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mWeaponEntity;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				mWeaponEntity = value;
			}
		}

		/// <summary>
		/// GetEvent will return a WeaponBurstGraceBeginEvent
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static WeaponBurstGraceBeginEvent GetEvent(Entity<Sim> weaponEntity)
		{
			CarbonProfiler.BeginSample("WeaponBurstGraceBeginEvent.GetEvent");

			// The instance may be a released one from the pool, and the assignment below replaces
			// whatever it held.
			var newEvent = GetObjectFromPoolOrCreateNew();

			newEvent.WeaponEntity = weaponEntity;

			CarbonProfiler.EndSample();

			return newEvent;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnEventReleased()
		{
			CarbonProfiler.BeginSample("WeaponBurstGraceBeginEvent.OnEventReleased");

			// Dropping the reference on release means an idle pooled event holds no entity.
			WeaponEntity = null;

			CarbonProfiler.EndSample();
		}
	}
}
