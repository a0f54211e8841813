namespace Carbon.Simulation
{
	using Carbon.Core.Algorithms;
	using Carbon.Core.Entities;
	using Carbon.Core.ObjectPooling;
	using Carbon.Core.Profiling;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// WeaponIsEnabledAndCanAttackTargetPredicate is used to check if a weapon
	/// entity is is enabled and  can attack the current target aquired by
	/// its targeting state machine.
	/// </summary>
	public struct WeaponIsEnabledAndCanAttackTargetPredicate : IPredicate<Entity<Sim>>
	{
		private readonly Target<Sim> mTarget;
		private readonly bool mRequireTargetInRange;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public WeaponIsEnabledAndCanAttackTargetPredicate(Target<Sim> target, bool requireTargetInRange)
		{
			mTarget = target;
			mRequireTargetInRange = requireTargetInRange;
		}

		/// <summary>
		/// Check if the weapon entity is enabled and can attack the current target.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Invoke(Entity<Sim> weaponEntity)
		{
			// Dead or null weapons never qualify, so callers can pass stale entity references.
			if (weaponEntity == null || !weaponEntity.IsAlive)
			{
				return false;
			}

			// Assumes every live weapon entity carries a Weapon.
			var weaponComponent = weaponEntity.GetComponent<Weapon>();

			if (!weaponComponent.IsEnabled())
			{
				return false;
			}

			// Range is checked only when mRequireTargetInRange is set.
			return AttackHelper.CanWeaponAttackTarget(weaponEntity, mTarget, mRequireTargetInRange);
		}
	}
}
