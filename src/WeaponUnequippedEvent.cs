/*
 * A pooled external event recording a weapon, the holder it left and whether it was a temporary
 * weapon. GetEvent fills a fresh instance from the base pool, with the flag defaulting to false.
 * Clone copies all three values into another fresh instance. Releasing the event clears the two
 * entity references.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;


namespace Carbon.Simulation
{
    /// <summary>
    /// Event raised when a weapon leaves its holder. Instances are pooled like the other weapon
    /// events.
    /// </summary>
    public sealed class WeaponUnequippedEvent<TEntity> : ExternalEvent<WeaponUnequippedEvent<TEntity>> where TEntity : EntityType
    {
        public Entity<TEntity> WeaponEntity
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private set;
        }


        public Entity<TEntity> PreviousWeaponHolderEntity
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private set;
        }
        
        
        /// <summary>
        /// Set from GetEvent's temporaryWeapon argument, so it is false unless the caller passes
        /// true.
        /// </summary>
        public bool TemporaryWeapon
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private set;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override WeaponUnequippedEvent<TEntity> Clone()
        {
            // All three values are copied, so the clone matches the original field for field.
            WeaponUnequippedEvent<TEntity> weaponUnequippedEvent = GetEvent();
            weaponUnequippedEvent.WeaponEntity = WeaponEntity;
            weaponUnequippedEvent.PreviousWeaponHolderEntity = PreviousWeaponHolderEntity;
            weaponUnequippedEvent.TemporaryWeapon = TemporaryWeapon;

            return weaponUnequippedEvent;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static WeaponUnequippedEvent<TEntity> GetEvent(Entity<TEntity> weaponEntity, Entity<TEntity> previousWeaponHolderEntity, bool temporaryWeapon = false)
        {
            WeaponUnequippedEvent<TEntity> weaponUnequippedEvent = GetEvent();
            weaponUnequippedEvent.WeaponEntity = weaponEntity;
            weaponUnequippedEvent.PreviousWeaponHolderEntity = previousWeaponHolderEntity;
            weaponUnequippedEvent.TemporaryWeapon = temporaryWeapon;


            return weaponUnequippedEvent;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void OnEventReleased()
        {
            // The entity references are cleared so a pooled instance does not keep the weapon or
            // its former holder alive after release.
            WeaponEntity = null;
            PreviousWeaponHolderEntity = null;
        }
    }
}
