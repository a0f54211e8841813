/*
 * Tracks the weapon entities an entity holds. They are split into permanent and temporary sets,
 * plus an AllWeapons set kept sorted by entity id. Each set is keyed by the weapon entity, so
 * Contains and Remove take the entity itself. The array also names a leading weapon (the first
 * added to an empty array) and a primary weapon (set with it when that first weapon is permanent).
 * Removing the leading weapon falls back to the lowest-id weapon left, and removing a permanent
 * primary makes it the current leading weapon.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Utility;
using Carbon.Core.Utility.Debugging;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public readonly struct WeaponEntityArrayItem<TEntity> : IComparable<WeaponEntityArrayItem<TEntity>> where TEntity : EntityType
    {
        public readonly Entity<TEntity> WeaponEntity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WeaponEntityArrayItem(Entity<TEntity> weaponEntity)
        {
            WeaponEntity = weaponEntity;
        }

        /// <summary>
        /// Items sort by entity id, an order that is the same on every peer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CompareTo(WeaponEntityArrayItem<TEntity> other)
        {
            return WeaponEntity.Id.CompareTo(other.WeaponEntity.Id);
        }
    }

    /// <summary>
    /// Keyed by the wrapped weapon entity, so items are looked up and removed by entity alone.
    /// </summary>
    public class WeaponKeyedCollection<TEntity> : KeyedCollection<Entity<TEntity>, WeaponEntityArrayItem<TEntity>>
        where TEntity : EntityType
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Entity<TEntity> GetKeyForItem(WeaponEntityArrayItem<TEntity> item)
        {
            return item.WeaponEntity;
        }
    }

    public sealed class WeaponEntityArray<TEntity> : PooledComponentBase<TEntity, WeaponEntityArray<TEntity>>
        where TEntity : EntityType
    {
        /// <summary>
        /// Two permanent plus two temporary, four in all.
        /// </summary>
        public const int kAllWeaponsCapacity = kPermanentWeaponsCapacity + kTemporaryWeaponsCapacity;

        const int kPermanentWeaponsCapacity = 2;
        const int kTemporaryWeaponsCapacity = 2;

        public WeaponEntityArrayAttributes Attributes;

        public Entity<TEntity> LeadingWeapon;

        public Entity<TEntity> PrimaryWeapon;

        public readonly WeaponKeyedCollection<TEntity> PermanentWeapons = new WeaponKeyedCollection<TEntity>();
        public readonly WeaponKeyedCollection<TEntity> TemporaryWeapons = new WeaponKeyedCollection<TEntity>();
        public readonly WeaponKeyedCollection<TEntity> AllWeapons = new WeaponKeyedCollection<TEntity>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static WeaponEntityArray<TEntity> Reserve(WeaponEntityArrayAttributes attributes)
        {
            var wea = Reserve();

            wea.Attributes = attributes;

            return wea;
        }

        /// <summary>
        /// Disposes the three collections and clears the attributes and both weapon references
        /// before the array goes back to its pool.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            AllWeapons.DisposeIfReferenceIsNotNull();
            PermanentWeapons.DisposeIfReferenceIsNotNull();
            TemporaryWeapons.DisposeIfReferenceIsNotNull();

            Attributes = default;
            LeadingWeapon = default;
            PrimaryWeapon = default;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearAllWeapons()
        {
            PermanentWeapons.Clear();
            TemporaryWeapons.Clear();
            AllWeapons.Clear();

            LeadingWeapon = Entity<TEntity>.None;
            PrimaryWeapon = Entity<TEntity>.None;
        }

        /// <summary>
        /// Leading and primary are set only when there is no leading weapon, so a permanent weapon
        /// added after a temporary one leaves PrimaryWeapon unchanged. AllWeapons is re-sorted by
        /// id after every add.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddPermanentWeapon(Entity<TEntity> weapon)
        {
            if (LeadingWeapon == Entity<TEntity>.None)
            {
                LeadingWeapon = weapon;
                PrimaryWeapon = weapon;
            }

            var wnMain = new WeaponEntityArrayItem<TEntity>(weapon);

            PermanentWeapons.Add(wnMain);
            AllWeapons.Add(wnMain);

            AllWeapons.Sort();
        }

        /// <summary>
        /// A temporary weapon can become the leading weapon here but is never made primary.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddTemporaryWeapon(Entity<TEntity> weapon)
        {
            if (LeadingWeapon == Entity<TEntity>.None)
            {
                LeadingWeapon = weapon;
            }

            var wnMain = new WeaponEntityArrayItem<TEntity>(weapon);

            TemporaryWeapons.Add(wnMain);
            AllWeapons.Add(wnMain);

            AllWeapons.Sort();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemovePermanentWeapon(Entity<TEntity> weapon)
        {
            EARAssert.Condition(
                $"AllWeapons doesn't contain the given weapon! Given weapon: {weapon}",
                AllWeapons.Contains(weapon));

            PermanentWeapons.Remove(weapon);
            AllWeapons.Remove(weapon);

            // Because AllWeapons is sorted by id, the new leader is the remaining weapon with the
            // lowest id. With ids 3, 7 and 9 and leader 3 removed, 7 leads.
            if (weapon == LeadingWeapon)
            {
                LeadingWeapon = AllWeapons.Count == 0 ? Entity<TEntity>.None : AllWeapons[0].WeaponEntity;
            }

            // Checked after the leader is updated, so a removed primary is replaced by the new
            // leader. That leader can be a temporary weapon, or None when the array is empty.
            if (weapon == PrimaryWeapon)
            {
                PrimaryWeapon = LeadingWeapon;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveTemporaryWeapon(Entity<TEntity> weapon)
        {
            EARAssert.Condition(
                $"AllWeapons doesn't contain the given weapon! Given weapon: {weapon}",
                AllWeapons.Contains(weapon));

            TemporaryWeapons.Remove(weapon);
            AllWeapons.Remove(weapon);

            // Only the leading weapon falls back here; PrimaryWeapon is not touched when a
            // temporary weapon is removed.
            if (weapon == LeadingWeapon)
            {
                LeadingWeapon = AllWeapons.Count == 0 ? Entity<TEntity>.None : AllWeapons[0].WeaponEntity;
            }
        }
    }
}
