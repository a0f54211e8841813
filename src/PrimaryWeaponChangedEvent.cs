/*
 * A pooled external event holding two entities: the holder and the weapon that is now its primary
 * one. GetEvent fills a fresh instance from the base pool, and Clone copies both entities into
 * another fresh instance. Releasing the event clears both references. The type parameter lets the
 * same event serve any entity type.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;


namespace Carbon.Simulation
{
    /// <summary>
    /// Event announcing a holder's new primary weapon. It is pooled like the other weapon events.
    /// </summary>
    public sealed class PrimaryWeaponChangedEvent<TEntity> : ExternalEvent<PrimaryWeaponChangedEvent<TEntity>> where TEntity : EntityType
    {
        public Entity<TEntity> NewPrimaryWeaponEntity
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private set;
        }


        public Entity<TEntity> WeaponHolderEntity
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private set;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override PrimaryWeaponChangedEvent<TEntity> Clone()
        {
            // Clone takes a new pooled instance instead of returning this, so the copy is a
            // separate pooled object with its own release.
            PrimaryWeaponChangedEvent<TEntity> primaryWeaponChangedEvent = GetEvent();
            primaryWeaponChangedEvent.NewPrimaryWeaponEntity = NewPrimaryWeaponEntity;
            primaryWeaponChangedEvent.WeaponHolderEntity = WeaponHolderEntity;

            return primaryWeaponChangedEvent;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static PrimaryWeaponChangedEvent<TEntity> GetEvent(Entity<TEntity> newPrimaryWeaponEntity, Entity<TEntity> weaponHolderEntity)
        {
            PrimaryWeaponChangedEvent<TEntity> primaryWeaponChangedEvent = GetEvent();
            primaryWeaponChangedEvent.NewPrimaryWeaponEntity = newPrimaryWeaponEntity;
            primaryWeaponChangedEvent.WeaponHolderEntity = weaponHolderEntity;

            return primaryWeaponChangedEvent;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void OnEventReleased()
        {
            // Both references are cleared so a pooled instance no longer points at the entities
            // after release.
            NewPrimaryWeaponEntity = null;
            WeaponHolderEntity = null;
        }
    }
}
