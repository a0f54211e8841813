namespace Carbon.Simulation
{
	using Carbon.Core.Events;
	using Carbon.Core.Entities;
	using Carbon.Core.ObjectPooling;
	using Carbon.Core.Profiling;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Created when a weapon switch blocking state completes, indicating the weapon is able to return to the leading weapon state
	/// </summary>
	public sealed class LeadingWeaponChangedEvent<TEntity> : ExternalEvent<LeadingWeaponChangedEvent<TEntity>> where TEntity : EntityType
	{
		private Entity<TEntity> mNewLeadingWeaponEntity;
		private Entity<TEntity> mWeaponHolderEntity;

		public Entity<TEntity> NewLeadingWeaponEntity
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mNewLeadingWeaponEntity;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				mNewLeadingWeaponEntity = value;
			}
		}

		public Entity<TEntity> WeaponHolderEntity
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mWeaponHolderEntity;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				mWeaponHolderEntity = value;
			}
		}

		/// <summary>
		/// GetEvent will return a leading weapon changed event
		/// </summary>
		/// <param name="newLeadingWeaponEntity"> This is the new leading weapon entity (could be the same as the previous leading weapon)</param>
		/// <param name="weaponHolderEntity"> This is the entity holding the weapon state</param>
		/// <returns> A LeadingWeaponChangedEvent with the associated entities </returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static LeadingWeaponChangedEvent<TEntity> GetEvent(Entity<TEntity> newLeadingWeaponEntity, Entity<TEntity> weaponHolderEntity)
		{
			CarbonProfiler.BeginSample("LeadingWeaponChangedEvent<TEntity>.GetEvent");

			// Pooled instances are reused, so both fields are set on every fetch.
			var newEvent = GetObjectFromPoolOrCreateNew();
			newEvent.NewLeadingWeaponEntity = newLeadingWeaponEntity;
			newEvent.WeaponHolderEntity = weaponHolderEntity;

			CarbonProfiler.EndSample();

			return newEvent;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnEventReleased()
		{
			CarbonProfiler.BeginSample("LeadingWeaponChangedEvent<TEntity>.OnEventReleased");

			// References are cleared on release so a pooled event does not keep entities alive.
			NewLeadingWeaponEntity = null;
			WeaponHolderEntity = null;

			CarbonProfiler.EndSample();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override LeadingWeaponChangedEvent<TEntity> Clone()
		{
			CarbonProfiler.BeginSample("LeadingWeaponChangedEvent<TEntity>.Clone");

			// The clone is a separate pooled instance with the same references, so releasing one
			// leaves the other's fields as they are.
			var clone = GetObjectFromPoolOrCreateNew();
			clone.NewLeadingWeaponEntity = NewLeadingWeaponEntity;
			clone.WeaponHolderEntity = WeaponHolderEntity;

			CarbonProfiler.EndSample();

			return clone;
		}
	}
}
