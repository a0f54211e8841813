/*
 * Computes level-scaled stats from an entity blueprint: a stat grows by a buff value times the
 * level, where the buff is read from the blueprint's enabled ProgressionBuffComponentAttributes by
 * attribute type and property name. Each getter asks TryGetProgressionBuffValue first; on a hit it
 * adds the scaled buff to a base value through GetProgressedValue, and otherwise it returns the
 * blueprint's usual value. GetWeaponPayload applies this to each weapon and truncates the six
 * results into a WeaponProgressionPayload.
 */
using System;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class ProgressionHelper
    {
        /// <summary>
        /// Returned by GetWeaponPayload when the blueprint has no enabled weapon component.
        /// </summary>
        public static WeaponProgressionPayload None = new WeaponProgressionPayload();
        public const int kDefaultLevel = 1;

        /// <summary>
        /// Reads the actor trait's level only for UseActorLevel; UseEntityLevel and any other
        /// value, including one outside the named cases, fall to the entity component's level.
        /// </summary>
        public static int GetLevelForEntity<TEntity>(
            Entity<TEntity> entity,
            LevelingBasedOn basedOn
        )
            where TEntity : EntityType
        {
            switch (basedOn)
            {
                case LevelingBasedOn.UseActorLevel:
                    return entity.Car<ActorTrait.TArg>().Level;

                default:
                case LevelingBasedOn.UseEntityLevel:
                    return entity.Car<EntityTrait.TArg>().EntityComponent.Level;
            }
        }

        /// <summary>
        /// Worked example: original max speed 4, buff 0.5, level 3 gives 4 + 0.5 × 3 = 5.5. With no
        /// buff, or a zero buff, the plain GetMaxSpeed() call is returned instead of the original
        /// value.
        /// </summary>
        public static Real GetMaxSpeed(EntityBlueprint blueprint, int level)
        {
            if (
                TryGetProgressionBuffValue(
                    blueprint,
                    typeof(MovementAttributes),
                    nameof(MovementAttributes.MaxSpeed),
                    out Real buffValue
                )
            )
            {
                return GetProgressedValue(
                    blueprint.GetMaxSpeed(forceUseOriginalValue: true),
                    buffValue,
                    level
                );
            }

            return blueprint.GetMaxSpeed();
        }

        /// <summary>
        /// The buff is looked up under InventoryComponentAttributes with the inventory ID's string
        /// form as the property name, so the buff component must key capacity buffs that way.
        /// </summary>
        public static Real GetInventoryCapacity(
            EntityBlueprint blueprint,
            InventoryAttributes inventoryID,
            int level
        )
        {
            if (
                TryGetProgressionBuffValue(
                    blueprint,
                    typeof(InventoryComponentAttributes),
                    inventoryID.ToString(),
                    out Real buffValue
                )
            )
            {
                return GetProgressedValue(
                    blueprint.GetInventoryCapacity(inventoryID, forceUseOriginalValue: true),
                    buffValue,
                    level
                );
            }

            return blueprint.GetInventoryCapacity(inventoryID);
        }

        /// <summary>
        /// Follows the same pattern as GetMaxSpeed: with a buff, the scaled buff is added to
        /// GetArmor(true); otherwise GetArmor() is returned.
        /// </summary>
        public static Real GetArmor(EntityBlueprint blueprint, int level)
        {
            if (
                TryGetProgressionBuffValue(
                    blueprint,
                    typeof(HealthAttributes),
                    nameof(HealthAttributes.Armor),
                    out Real buffValue
                )
            )
            {
                return GetProgressedValue(blueprint.GetArmor(true), buffValue, level);
            }

            return blueprint.GetArmor();
        }

        /// <summary>
        /// Returns None when there is no enabled weapon component; a disabled one counts as absent.
        /// </summary>
        public static WeaponProgressionPayload GetWeaponPayload(
            EntityBlueprint blueprint,
            int level
        )
        {
            if (
                !blueprint.TryGetEntityAttribute(
                    out WeaponComponentAttributes weaponComponent,
                    onlyFindEnabled: true
                )
            )
            {
                return None;
            }

            var payload = new WeaponProgressionPayload();
            // Buffs are keyed by WeaponAttributes and property name, not by weapon, so one buff
            // applies to every weapon: damages 10 and 20 with a buff of 2 at level 3 become 16 and
            // 26 before truncation.
            for (int i = 0; i < weaponComponent.Weapons.Count; i++)
            {
                WeaponAttributes weapon = weaponComponent.Weapons[i];

                var weaponPayload = new WeaponProgressionPayload.WeaponPayload();
                weaponPayload.MaxDamage = Real.Truncate(GetDamagePerHit(blueprint, weapon, level));
                weaponPayload.Reload = Real.Truncate(GetReloadTime(blueprint, weapon, level));
                weaponPayload.Burst = Real.Truncate(GetBurstTime(blueprint, weapon, level));
                weaponPayload.Cooldown = Real.Truncate(GetCooldownTime(blueprint, weapon, level));
                weaponPayload.Windup = Real.Truncate(GetWindupTime(blueprint, weapon, level));
                weaponPayload.Range = Real.Truncate(GetRange(blueprint, weapon, level));

                payload.weaponPayloads.Add(weaponPayload);
            }

            return payload;
        }

        private static Real GetDamagePerHit(
            EntityBlueprint blueprint,
            WeaponAttributes weapon,
            int level
        )
        {
            // The property names are string literals, not nameof, so renaming a WeaponAttributes
            // property does not update them.
            const string kDamageProperty = "DamagePerHit";
            if (
                TryGetProgressionBuffValue(
                    blueprint,
                    typeof(WeaponAttributes),
                    kDamageProperty,
                    out Real buffValue
                )
            )
            {
                // Unlike max speed, inventory and armor, the weapon's own field is both the base
                // and the fallback.
                return GetProgressedValue(weapon.DamagePerHit, buffValue, level);
            }
            return weapon.DamagePerHit;
        }

        private static Real GetReloadTime(
            EntityBlueprint blueprint,
            WeaponAttributes weapon,
            int level
        )
        {
            const string kPropertyName = "Reload";
            if (
                TryGetProgressionBuffValue(
                    blueprint,
                    typeof(WeaponAttributes),
                    kPropertyName,
                    out Real buffValue
                )
            )
            {
                return GetProgressedValue(weapon.Reload, buffValue, level);
            }
            return weapon.Reload;
        }

        private static Real GetBurstTime(
            EntityBlueprint blueprint,
            WeaponAttributes weapon,
            int level
        )
        {
            const string kPropertyName = "Burst";
            if (
                TryGetProgressionBuffValue(
                    blueprint,
                    typeof(WeaponAttributes),
                    kPropertyName,
                    out Real buffValue
                )
            )
            {
                return GetProgressedValue(weapon.Burst, buffValue, level);
            }
            return weapon.Burst;
        }

        private static Real GetCooldownTime(
            EntityBlueprint blueprint,
            WeaponAttributes weapon,
            int level
        )
        {
            const string kPropertyName = "Cooldown";
            if (
                TryGetProgressionBuffValue(
                    blueprint,
                    typeof(WeaponAttributes),
                    kPropertyName,
                    out Real buffValue
                )
            )
            {
                return GetProgressedValue(weapon.Cooldown, buffValue, level);
            }
            return weapon.Cooldown;
        }

        private static Real GetWindupTime(
            EntityBlueprint blueprint,
            WeaponAttributes weapon,
            int level
        )
        {
            const string kPropertyName = "Windup";
            if (
                TryGetProgressionBuffValue(
                    blueprint,
                    typeof(WeaponAttributes),
                    kPropertyName,
                    out Real buffValue
                )
            )
            {
                return GetProgressedValue(weapon.Windup, buffValue, level);
            }
            return weapon.Windup;
        }

        private static Real GetRange(EntityBlueprint blueprint, WeaponAttributes weapon, int level)
        {
            const string kPropertyName = "Range";
            if (
                TryGetProgressionBuffValue(
                    blueprint,
                    typeof(WeaponAttributes),
                    kPropertyName,
                    out Real buffValue
                )
            )
            {
                return GetProgressedValue(weapon.Range, buffValue, level);
            }
            return weapon.Range;
        }

        /// <summary>
        /// The buff is added once per level with no offset, so level 0 returns the original value
        /// and level 1 already adds one full buff; a negative buff lowers the stat.
        /// </summary>
        public static Real GetProgressedValue(Real originalValue, Real buffValue, int level)
        {
            Real values = buffValue * level;
            Real sum = originalValue + values;
            return sum;
        }

        /// <summary>
        /// Succeeds only when all three hold: an enabled buff component exists, it has a value for
        /// the type and property, and that value is non-zero.
        /// </summary>
        private static bool TryGetProgressionBuffValue(
            EntityBlueprint blueprint,
            Type type,
            string propertyName,
            out Real buffValue
        )
        {
            if (
                blueprint.TryGetEntityAttribute(
                    out ProgressionBuffComponentAttributes buffComponent,
                    onlyFindEnabled: true
                )
                && buffComponent.TryGetPropertyValue(type, propertyName, out buffValue)
                && buffValue != Real.Zero
            )
            {
                return true;
            }
            // Reached on any failed condition, including a zero buff; resetting to zero also meets
            // the out-parameter rule when the component lookup fails first.
            buffValue = Real.Zero;
            return false;
        }
    }
}
