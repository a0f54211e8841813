/*
 * A synchronous event naming the weapon whose burst begins. GetEvent takes an instance from
 * ReservedEvents and sets the weapon. Release hands the instance back to ReservedEvents.Ignore,
 * and the weapon reference stays until the next GetEvent. Unlike the other event types here, the
 * class is not sealed.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;


namespace Carbon.Simulation
{
    public class WeaponBurstBeginEvent : SynchronousEvent<WeaponBurstBeginEvent>
    {
        public Entity<Sim> WeaponEntity
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private set;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static WeaponBurstBeginEvent GetEvent(Entity<Sim> weaponEntity)
        {
            WeaponBurstBeginEvent weaponBurstBeginEvent = ReservedEvents.Obtain();
            weaponBurstBeginEvent.WeaponEntity = weaponEntity;

            return weaponBurstBeginEvent;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void OnEventReleased()
        {
            ReservedEvents.Ignore(this);
        }
    }
}
