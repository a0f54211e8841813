/*
 * External event that reports a weapon entity being enabled or disabled. Instances are pooled:
 * GetEvent and Clone each take one from the pool and fill both fields, and release clears the
 * entity.
 */
namespace Carbon.Simulation
{
	using Carbon.Core.Events;
	using Carbon.Core.Entities;
	using Carbon.Core.ObjectPooling;
	using Carbon.Core.Profiling;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Created when a weapon is enabled or disabled
	/// </summary>
	public sealed class WeaponToggledEvent<TEntity> : ExternalEvent<WeaponToggledEvent<TEntity>> where TEntity : EntityType
	{
		private Entity<TEntity> mWeaponEntity;
		private bool mEnabled;

		public Entity<TEntity> WeaponEntity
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

		public bool Enabled
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mEnabled;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				mEnabled = value;
			}
		}

		/// <summary>
		/// GetEvent will return a WeaponToggledEvent
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static WeaponToggledEvent<TEntity> GetEvent(Entity<TEntity> weaponEntity, bool enabled)
		{
			CarbonProfiler.BeginSample("WeaponToggledEvent<TEntity>.GetEvent");

			var newEvent = GetObjectFromPoolOrCreateNew();
			newEvent.WeaponEntity = weaponEntity;
			// Both fields are written on every call, so a recycled event never keeps an old flag.
			newEvent.Enabled = enabled;

			CarbonProfiler.EndSample();

			return newEvent;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnEventReleased()
		{
			CarbonProfiler.BeginSample("WeaponToggledEvent<TEntity>.OnEventReleased");

			// Enabled is left as it was, because GetEvent and Clone always overwrite it before the
			// event is used again.
			WeaponEntity = null;

			CarbonProfiler.EndSample();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override WeaponToggledEvent<TEntity> Clone()
		{
			CarbonProfiler.BeginSample("WeaponToggledEvent<TEntity>.Clone");

			// The clone is a separate pooled instance carrying the same entity and flag, so it is
			// released on its own.
			var clone = GetObjectFromPoolOrCreateNew();
			clone.WeaponEntity = WeaponEntity;
			clone.Enabled = Enabled;

			CarbonProfiler.EndSample();

			return clone;
		}
	}
}
