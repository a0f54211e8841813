using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Applies damage and healing to an entity's vitals: the inventories that the game's vitals
    /// track, in the order GameAttributes.VitalAttributes lists them (damage goes top down).
    /// </summary>
    /// <remarks>
    /// Written for this version's vitals (VitalsAttributes.TrackingInventory, UseDamageModifiers,
    /// AllowBleedover; Store inventories; WeaponDamageModifierAttributes against the target's armor
    /// type). VitalsProcessor.cs in the tree is another version's processor and stays out.
    /// </remarks>
    public static class VitalsProcessor
    {
        /// <summary>
        /// The scalar of a hit outside every falloff entry's reach, or with no falloff profile.
        /// </summary>
        public static readonly Real kDefaultFalloffScalar = Real.One;

        /// <summary>
        /// Changes the vitals of principal by amount. Damage starts at the first vital the entity
        /// has; what a vital cannot absorb goes on to the next vital only when the vital allows
        /// bleed-over. Healing fills the vitals the same way up to their caps. Excluded vitals are
        /// skipped. Without canKill a damage change leaves every vital above its minimum. Each
        /// change posts a VitalTransactionCreatedEvent that records it. An entity without a Store,
        /// a zero or negative amount and the None operator change nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ApplyVitalChangeToEntity(Entity<Sim> principal,
                                                    Target<Sim> damageOrigin,
                                                    Entity<Sim> damageSource,
                                                    int amount,
                                                    VitalsOperator vitalsOperator,
                                                    WeaponDamageModifierAttributes[] weaponDamageModifiers,
                                                    VitalsExclusionAttributes vitalsExclusionAttributes,
                                                    bool canKill,
                                                    GameAttributes gameAttributes,
                                                    IEventBroadcaster eventBroadcaster,
                                                    bool isCommanderAbility)
        {
            // isCommanderAbility is handed on by the callers but no rule of this version reads it.
            Store<Sim> store;
            if (amount <= 0 ||
                vitalsOperator == VitalsOperator.None ||
                gameAttributes.VitalAttributes == null ||
                !principal.TryGet(out store))
            {
                return;
            }

            bool isDamage = vitalsOperator == VitalsOperator.Damage;
            Real remaining = amount;
            foreach (Reference<VitalsAttributes> vitalReference in gameAttributes.VitalAttributes)
            {
                VitalsAttributes vital = vitalReference;
                if (vital == null || IsExcluded(vital, vitalsExclusionAttributes))
                {
                    continue;
                }

                InventoryAttributes inventoryID = vital.TrackingInventory;
                Inventory inventory = inventoryID != null ? store.InventoryManager.GetInventory(inventoryID) : null;
                if (inventory == null)
                {
                    continue;
                }

                Real change = isDamage && vital.UseDamageModifiers
                    ? ApplyDamageModifiers(remaining, weaponDamageModifiers, principal)
                    : remaining;
                if (change <= Real.Zero)
                {
                    break;
                }

                Real applied;
                if (isDamage)
                {
                    Real absorbable = inventory.CurrentAmount - inventory.MinimumAmount;
                    if (!canKill)
                    {
                        absorbable -= Real.One;
                    }
                    applied = absorbable > Real.Zero ? inventory.RemoveAmount(Real.Min(change, absorbable)) : Real.Zero;
                }
                else
                {
                    applied = inventory.AddAmount(change);
                }

                if (applied > Real.Zero)
                {
                    var transaction = new Transaction<Sim>(inventoryID,
                                                           applied,
                                                           isDamage ? TransactionOperator.Remove : TransactionOperator.Add,
                                                           damageSource,
                                                           Entity<Sim>.Invalid);
                    bool depleted = isDamage && inventory.CurrentAmount <= inventory.MinimumAmount;
                    eventBroadcaster.Post(VitalTransactionCreatedEvent<Sim>.GetEvent(principal, transaction, damageOrigin, depleted));
                }

                // What this vital did not take, as a share of the hit before its modifiers;
                // multiplied before dividing, so an unmodified hit passes on exactly change - applied.
                remaining = applied >= change ? Real.Zero : remaining * (change - applied) / change;
                if (remaining <= Real.Zero || !vital.AllowBleedover)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Tells listeners that damageEntity engaged principal through its vitals.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PostVitalFirstEngagementEvent(Entity<Sim> principal, Target<Sim> accessory, Entity<Sim> damageEntity, IEventBroadcaster eventBroadcaster)
        {
            eventBroadcaster.Post(VitalFirstEngagementEvent.GetEvent(damageEntity, principal));
        }

        private static bool IsExcluded(VitalsAttributes vital, VitalsExclusionAttributes vitalsExclusionAttributes)
        {
            if (vitalsExclusionAttributes?.ExcludedVitals == null)
            {
                return false;
            }

            foreach (Reference<VitalsAttributes> excluded in vitalsExclusionAttributes.ExcludedVitals)
            {
                if ((VitalsAttributes)excluded == vital)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each modifier made for the target's armor type changes the amount by its operator, in
        /// the order listed; a target without armor takes the amount unchanged. Never below zero.
        /// </summary>
        private static Real ApplyDamageModifiers(Real amount, WeaponDamageModifierAttributes[] weaponDamageModifiers, Entity<Sim> target)
        {
            ArmorComponent armor = target.GetComponent<ArmorComponent>();
            ArmorTypeAttributes armorType = armor?.Attributes != null ? (ArmorTypeAttributes)armor.Attributes.ArmorType : null;
            if (weaponDamageModifiers == null || armorType == null)
            {
                return amount;
            }

            foreach (WeaponDamageModifierAttributes modifier in weaponDamageModifiers)
            {
                if (modifier == null || (ArmorTypeAttributes)modifier.ArmorType != armorType)
                {
                    continue;
                }

                switch (modifier.DamageOperator)
                {
                    case DamageModifierOperator.Add:
                        amount += modifier.DamageModifier;
                        break;
                    case DamageModifierOperator.Remove:
                        amount -= modifier.DamageModifier;
                        break;
                    case DamageModifierOperator.Multiply:
                        amount *= modifier.DamageModifier;
                        break;
                }
            }

            return amount > Real.Zero ? amount : Real.Zero;
        }
    }
}
