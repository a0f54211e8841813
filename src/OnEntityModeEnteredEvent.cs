using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled synchronous event that reports an entity has entered a mode that has attributes;
    /// EntityModeProcessor posts it.
    /// </summary>
    public sealed class OnEntityModeEnteredEvent : SynchronousEvent<OnEntityModeEnteredEvent>
    {
        public Entity<Sim> Entity { get { return mEntity; } }

        private Entity<Sim> mEntity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OnEntityModeEnteredEvent GetEvent(Entity<Sim> entity)
        {
            OnEntityModeEnteredEvent evnt = Reserve();
            evnt.mEntity = entity;
            return evnt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            mEntity = null;
        }
    }
}
