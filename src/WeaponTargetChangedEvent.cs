/*
 * Generic external event reporting a weapon's change of target, with both the previous and the new
 * target, for any entity type. GetEvent sets all three values, and Clone throws
 * NotSupportedException. On release, the weapon reference is nulled and both targets return to
 * Target.None rather than null.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public class WeaponTargetChangedEvent<TEntity> : ExternalEvent<WeaponTargetChangedEvent<TEntity>>
        where TEntity : EntityType
    {
        
        public static WeaponTargetChangedEvent<TEntity> GetEvent(Entity<TEntity> weaponEntity, Target<TEntity> previousTarget, Target<TEntity> newTarget)
        {
            var evt = GetEvent();
            evt.WeaponEntity = weaponEntity;
            evt.PreviousTarget = previousTarget;
            evt.NewTarget = newTarget;

            return evt;
        }

        public Entity<TEntity> WeaponEntity { get; private set; }
        public Target<TEntity> PreviousTarget { get; private set; }
        public Target<TEntity> NewTarget { get; private set; }
        
        public override WeaponTargetChangedEvent<TEntity> Clone()
        {
            throw new System.NotSupportedException("Events of this type shouldn't be cloned");
        }

        protected override void OnEventReleased()
        {
            WeaponEntity = null;
            // None is the same value the weapons processor passes when a weapon drops its target.
            PreviousTarget = Target<TEntity>.None;
            NewTarget = Target<TEntity>.None;
        }
    }
}
