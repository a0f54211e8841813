/*
 * External event carrying only the entity that a weapon entity array component was attached to.
 * GetEvent fills it from the base class's parameterless GetEvent, Clone throws
 * NotSupportedException, and release nulls the entity.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public class WeaponEntityArrayComponentAttachedEvent : ExternalEvent<WeaponEntityArrayComponentAttachedEvent>
    {
        public Entity<Sim> AttachedToEntity { get; private set; }

        public static WeaponEntityArrayComponentAttachedEvent GetEvent(Entity<Sim> attachedToEntity)
        {
            var evt = GetEvent();
            evt.AttachedToEntity = attachedToEntity;

            return evt;
        }

        public override WeaponEntityArrayComponentAttachedEvent Clone()
        {
            throw new System.NotSupportedException("This shouldn't be cloned due to limited usage");
        }

        protected override void OnEventReleased()
        {
            AttachedToEntity = null;
        }
    }
}
