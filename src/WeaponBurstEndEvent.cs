/*
 * Synchronous event naming a weapon whose burst ended; the weapons processor queues that weapon's
 * OnBurstEnd trigger for the next frame, and release clears the reference.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public class WeaponBurstEndEvent : SynchronousEvent<WeaponBurstEndEvent>
    {
        public Entity<Sim> WeaponEntity { get; private set; }

        public static WeaponBurstEndEvent GetEvent(Entity<Sim> weaponEntity)
        {
            var evt = GetEvent();
            evt.WeaponEntity = weaponEntity;

            return evt;
        }

        protected override void OnEventReleased()
        {
            WeaponEntity = null;
        }
    }
}
