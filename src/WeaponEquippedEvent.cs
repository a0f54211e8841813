/*
 * Generic external event reporting that a weapon entity was equipped to a holder, for any entity
 * type. GetEvent fills the weapon, the holder and a temporary-weapon flag that defaults to false.
 * Clone throws NotSupportedException, and release nulls the two entity references.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class WeaponEquippedEvent<TEntity> : ExternalEvent<WeaponEquippedEvent<TEntity>>
        where TEntity : EntityType
    {
        public static WeaponEquippedEvent<TEntity> GetEvent(
            Entity<TEntity> weaponEntity,
            Entity<TEntity> weaponHolderEntity,
            bool temporaryWeapon = false)
        {
            var evt = GetEvent();
            evt.WeaponEntity = weaponEntity;
            evt.WeaponHolderEntity = weaponHolderEntity;
            evt.TemporaryWeapon = temporaryWeapon;

            return evt;
        }

        public Entity<TEntity> WeaponEntity { get; private set; }
        public Entity<TEntity> WeaponHolderEntity { get; private set; }
        /// <summary>
        /// Set on every GetEvent call, and false unless the caller passes true.
        /// </summary>
        public bool TemporaryWeapon { get; private set; }

        public override WeaponEquippedEvent<TEntity> Clone()
        {
            throw new System.NotSupportedException("Events of this type shouldn't be cloned");
        }

        protected override void OnEventReleased()
        {
            WeaponEntity = null;
            WeaponHolderEntity = null;
        }
    }
}
