using System.Runtime.CompilerServices;
using Carbon.Core.Events;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    /// <summary>
    /// An event sent out when a targetable instance has been created and is ready to be utilized.
    /// Example: A building instance placed and ready to be used.
    /// </summary>
    public sealed class TargetableCreatedEvent : SynchronousEvent<TargetableCreatedEvent>
    {
        /// <summary>
        /// Wraps a created targetable entity in a pooled event. The instance is reused after
        /// release, so do not keep it past handling.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TargetableCreatedEvent GetEvent(Entity<Sim> entity)
        {
            var e = GetPooledObject();
            e.Entity = entity;
            return e;
        }

        /// <summary>
        /// Clears the reference so the pooled instance keeps no entity alive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Entity = null;
        }

        public Entity<Sim> Entity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
    }
}
