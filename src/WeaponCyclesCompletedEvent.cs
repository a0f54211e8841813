using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// Synchronous pooled event that carries the weapon entity whose cycles have completed.
    /// </summary>
    public sealed class WeaponCyclesCompletedEvent : SynchronousEvent<WeaponCyclesCompletedEvent>
    {
        public Entity<Sim> WeaponEntity { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] private set; }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static WeaponCyclesCompletedEvent GetEvent(Entity<Sim> weaponEntity)
        {
            // The instance is pooled; WeaponEntity is reassigned on every call and cleared on
            // release.
            var @event = GetEvent();
            @event.WeaponEntity = weaponEntity;
            return @event;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            WeaponEntity = default;
        }
    }
}
