/*
 * Carries one weapon hit as an immutable record: the target, the approximate impact point, the
 * shot direction, the weapon attributes, the weapon and the source entity. The synchronous
 * WeaponHitEvent wraps the record. For an instant hit, the weapons processor posts the event and
 * also keeps the record in its list for the frame. Because the record is a struct, the kept copy
 * is untouched when release resets the event's Record to default.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public struct WeaponHitEventRecord
    {
        // Target that's been hit
        public readonly Target<Sim> Target;
        // Approximate hit impact position of shot
        public readonly Vector3 HitPosition;
        // Direction of hit
        public readonly Vector3 ShotDirection;
        // Attributes of weapon that produced shot
        public readonly WeaponAttributes WeaponAttributes;
        // Weapon entity
        public readonly Entity<Sim> WeaponEntity;
        // Entity generating shot, may not be attached entity
        public readonly Entity<Sim> SourceEntity;

        /// <summary>
        /// Each argument maps one to one onto a readonly field, so the record can't change after
        /// construction; a different hit needs a new record.
        /// </summary>
        public WeaponHitEventRecord(
            Target<Sim> target,
            Vector3 hitPosition,
            Vector3 shotDirection,
            WeaponAttributes weaponAttributes,
            Entity<Sim> weaponEntity,
            Entity<Sim> sourceEntity)
        {
            Target = target;
            HitPosition = hitPosition;
            ShotDirection = shotDirection;
            WeaponAttributes = weaponAttributes;
            WeaponEntity = weaponEntity;
            SourceEntity = sourceEntity;
        }
    }

    public class WeaponHitEvent : SynchronousEvent<WeaponHitEvent>
    {
        public WeaponHitEventRecord Record { get; private set; }

        public static WeaponHitEvent GetEvent(
            Target<Sim> target,
            Vector3 hitPosition,
            Vector3 shotDirection,
            WeaponAttributes weaponAttributes,
            Entity<Sim> weaponEntity,
            Entity<Sim> sourceEntity)
        {
            var evt = GetEvent();
            evt.Record = new WeaponHitEventRecord(target, hitPosition, shotDirection, weaponAttributes, weaponEntity, sourceEntity);
            return evt;
        }

        protected override void OnEventReleased()
        {
            Record = default;
        }
    }
}
