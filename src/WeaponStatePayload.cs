using System.Runtime.CompilerServices;
using Carbon.Core.Events;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    public struct WeaponStatePayload
    {
        public readonly Weapon WeaponStateMachine;
        public readonly IEventBroadcaster EventBroadcaster;

        public readonly PoolManager WeaponStatePools;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WeaponStatePayload(Weapon weaponStateMachine, IEventBroadcaster eventBroadcaster, PoolManager weaponStatePools)
        {
            WeaponStateMachine = weaponStateMachine;
            EventBroadcaster = eventBroadcaster;

            WeaponStatePools = weaponStatePools;
        }
    }
}
