/*
 * Synchronous event naming the entity that changed the map; GetEvent fills a reserved instance and
 * OnEventReleased clears it.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class ModifyMapEvent : SynchronousEvent<ModifyMapEvent>
    {
        private Entity<Sim> mModifierEntity;

        public Entity<Sim> ModifierEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mModifierEntity;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => mModifierEntity = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ModifyMapEvent GetEvent(Entity<Sim> modifierEntity)
        {
            var modifyMapEvent = Reserve(out _);
            modifyMapEvent.ModifierEntity = modifierEntity;
            return modifyMapEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Clearing the entity lets a reused event start without a stale modifier.
            mModifierEntity = null;
            base.OnEventReleased();
        }
    }

}
