/*
 * Predicate that passes only live weapon entities whose Weapon component reports itself enabled.
 */
namespace Carbon.Simulation
{
	using Carbon.Core.Algorithms;
	using Carbon.Core.Entities;
	using Carbon.Core.ObjectPooling;
	using Carbon.Core.Profiling;
	using System.Runtime.CompilerServices;
	using Carbon.Core;

	public struct WeaponIsEnabledPredicate : IPredicate<Entity<Sim>>
	{
		/// <summary>
		/// Check if the weapon entity is enabled.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Invoke(Entity<Sim> weaponEntity)
		{
			if (weaponEntity == null || !weaponEntity.IsAlive)
			{
				return false;
			}

			var weaponComponent = weaponEntity.GetComponent<Weapon>();

			// A live entity with no Weapon component counts as disabled rather than failing.
			if (weaponComponent == null || !weaponComponent.IsEnabled())
			{
				return false;
			}

			return true;
		}
	}
}
