/*
 * External event raised for an entity given a weapon component, carrying that entity and its
 * weapon attributes. The weapons processor handles it by pointing the new weapon's event
 * broadcaster at itself. Cloning throws NotSupportedException, and release nulls both references.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public class WeaponComponentAttachedEvent : ExternalEvent<WeaponComponentAttachedEvent>
    {
        public Entity<Sim> AttachedToEntity { get; private set; }
        public Data.WeaponAttributes Attributes { get; private set; }

        public static WeaponComponentAttachedEvent GetEvent(Entity<Sim> attachedToEntity, Data.WeaponAttributes attributes)
        {
            var evt = GetEvent();
            evt.AttachedToEntity = attachedToEntity;
            evt.Attributes = attributes;

            return evt;
        }

        public override WeaponComponentAttachedEvent Clone()
        {
            throw new System.NotSupportedException("This shouldn't be cloned due to limited usage");
        }

        protected override void OnEventReleased()
        {
            AttachedToEntity = null;
            Attributes = null;
        }
    }
}
