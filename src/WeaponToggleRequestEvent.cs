/*
 * A pooled, synchronous request to enable or disable one weapon entity. GetEvent takes an instance
 * from Create, points its dispatcher at that weapon entity and records the wanted state. The
 * properties have private setters, so only GetEvent fills them.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Events.Dispatching;
using Carbon.Core.Pathfinding;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class WeaponToggleRequestEvent
        : SynchronousEvent<WeaponToggleRequestEvent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static WeaponToggleRequestEvent GetEvent(Entity<Sim> weaponEntity, bool enabled)
        {
            var eh = Create();

            eh.EventDispatcher = new EventDispatcher<Sim>(weaponEntity);

            eh.WeaponEntity = weaponEntity;
            eh.Enabled = enabled;

            return eh;
        }

        /// <summary>
        /// Clears both values so a reused instance carries no weapon or state from its last use.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            WeaponEntity = Entity<Sim>.None;
            Enabled = default;
        }

        public Entity<Sim> WeaponEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        public bool Enabled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
    }
}
