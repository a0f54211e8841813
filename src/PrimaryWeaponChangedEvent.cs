using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;


namespace Carbon.Simulation
{
    /// <summary>
    /// Networked event announcing a holder's new primary weapon. It is pooled through
    /// PrimaryWeaponChangedEvents.Collection.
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


        /// <summary>
        /// Runs once per closed TEntity type, so each instantiation registers its own network
        /// action.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static PrimaryWeaponChangedEvent()
        {
            PrimaryWeaponChangedEvents.RegisterNetworkAction();
        }


        /// <summary>
        /// Copies both properties into a fresh pooled instance. New properties must be added here
        /// as well.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override PrimaryWeaponChangedEvent<TEntity> Clone()
        {
            PrimaryWeaponChangedEvent<TEntity> primaryWeaponChangedEvent = PrimaryWeaponChangedEvents.Collection.Obtain();
            primaryWeaponChangedEvent.NewPrimaryWeaponEntity = NewPrimaryWeaponEntity;
            primaryWeaponChangedEvent.WeaponHolderEntity = WeaponHolderEntity;

            return primaryWeaponChangedEvent;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static PrimaryWeaponChangedEvent<TEntity> GetEvent(Entity<TEntity> newPrimaryWeaponEntity, Entity<TEntity> weaponHolderEntity)
        {
            PrimaryWeaponChangedEvent<TEntity> primaryWeaponChangedEvent = PrimaryWeaponChangedEvents.Collection.Obtain();
            primaryWeaponChangedEvent.NewPrimaryWeaponEntity = newPrimaryWeaponEntity;
            primaryWeaponChangedEvent.WeaponHolderEntity = weaponHolderEntity;

            return primaryWeaponChangedEvent;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void OnEventReleased()
        {
            PrimaryWeaponChangedEvents.Collection.Ignore(this);
        }
    }
}
