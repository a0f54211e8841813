namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;
	using Carbon.Core.Entities;
	using Carbon.Core.Profiling;
	using Carbon.Simulation.Data;

	/// <summary>
	/// Weapon component base class, it will contain a holder entity and a target.
	///
	/// VFX, animation, and sound components will have their own weapon component, which deriving from weapon component base.
	/// </summary>
	public abstract class WeaponComponentBase<TEntity, TComponent> : PooledComponentBase<TEntity, TComponent> where TEntity : EntityType where TComponent : WeaponComponentBase<TEntity, TComponent>, new()
	{
		private WeaponAttributes mAttributes;
		public Entity<TEntity> HolderEntity;
		public Target<TEntity> Target;

		/// <summary>
		/// Only derived components can assign the attributes.
		/// </summary>
		public WeaponAttributes Attributes
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mAttributes;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			protected set
			{
				mAttributes = value;
			}
		}

		/// <summary>
		/// If the weapon is enabled for the sake of attacking
		/// <returns> Return true if the weapon is enabled </returns>
		/// </summary>
		public abstract bool IsEnabled();

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected WeaponComponentBase()
		{
			CarbonProfiler.BeginSample("WeaponComponentBase<TEntity, TComponent>.WeaponComponentBase<TEntity, TComponent>");
			
			CarbonProfiler.EndSample();
		}
	}
}
