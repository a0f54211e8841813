/*
 * Reads unit stats from an entity blueprint: speed, inventory capacity, armour and a weapon
 * summary. Each getter falls back to zero, or to a default payload, when the blueprint lacks the
 * element it reads. For weapons it finds a weapon blueprint, reads its timing and damage, and
 * derives damage per second.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation {
	public static class UnitStatHelper {
		/// <summary>
		/// Returned by GetWeaponPayload when the blueprint has no weapon array.
		/// </summary>
		public static WeaponProgressionPayload DefaulTWeaponPayload;
		
		/// <summary>
		/// Zero when the blueprint has no mover attributes.
		/// </summary>
		public static Real GetMaxSpeed (EntityBlueprint blueprint) {
			var mover = blueprint.GetElement<MoverAttributes>();
			if (mover == null) {
				return Real.Zero;
			}

			return mover.MaximumSpeed;
		}
		/// <summary>
		/// Zero when the blueprint has no inventory loadout, or when the loadout has no entry for
		/// the given inventory.
		/// </summary>
		public static Real GetInventoryCapacity (EntityBlueprint blueprint, InventoryAttributes inventoryID) {
			var loadout = blueprint.GetElement<InventoryLoadoutAttributes>();
			if (loadout == null) {
				return Real.Zero;
			}

			if (loadout.Inventories.TryGetValue(inventoryID, out InventoryCapacityAttributes capacityLoadout)) {
				return capacityLoadout.Maximum;
			}
			else {
				return Real.Zero;
			}
		}
		
		/// <summary>
		/// Zero when the blueprint has no armour attributes.
		/// </summary>
		public static Real GetArmor (EntityBlueprint blueprint) {
			var armor = blueprint.GetElement<ArmorAttributes>();
			if (armor == null) {
				return Real.Zero;
			}
			
			return armor.ArmorAmount;
		}

		/// <summary>
		/// Uses the primary weapon's blueprint, and falls back to the first secondary weapon's
		/// blueprint only when the primary one is null.
		/// </summary>
		public static WeaponProgressionPayload GetWeaponPayload (EntityBlueprint blueprint) {
			var weaponArray = blueprint.GetElement<WeaponEntityArrayAttributes>();
			if (weaponArray == null) {
				return DefaulTWeaponPayload;
			}
			
			EntityBlueprint weaponBlueprint = (EntityBlueprint)weaponArray.PrimaryWeapon.Blueprint;
			if (weaponBlueprint == null) {
				weaponBlueprint = (EntityBlueprint)weaponArray.SecondaryWeapons[0].Blueprint;
			}
			
			// Every timing value feeds WeaponHelper.CalculateDamagePerSecond, and the payload
			// returns the raw values alongside the derived rate, with range taken from MaxRange.
			WeaponAttributes weapon       = weaponBlueprint.GetElement<WeaponAttributes>();
			int               shotsPerBurst = weapon.ShotsPerBurst,
							  frequency = weapon.Frequency;
			Real damagePerHit   = weapon.Amount,
				 reloadTime  = weapon.ReloadTime,
				 burstTime   = weapon.BurstTime,
				 cooldownTime = weapon.CooldownTime,
				 windupTime = weapon.WindupTime,
				 range = weapon.MaxRange,
				 dmgPerSec   = WeaponHelper.CalculateDamagePerSecond(damagePerHit, frequency, shotsPerBurst, burstTime, cooldownTime, windupTime, reloadTime);
			return new WeaponProgressionPayload{
				DamagePerHit = damagePerHit,
				Frequency    = frequency,
				ShotsPerBurst          = shotsPerBurst,
				BurstTime             = burstTime,
				CooldownTime      = cooldownTime,
				WindupTime     = windupTime,
				ReloadTime         = reloadTime,
				Range = range,
				DamagePerSecond = dmgPerSec
			};
		}
	}
}
