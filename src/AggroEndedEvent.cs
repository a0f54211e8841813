/*
 * An external event naming the entity whose aggro ended. The factory fills it, OnEventReleased
 * clears it, and Clone always throws.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// Announces that the entity's aggro ended.
    /// </summary>
    public sealed class AggroEndedEvent : ExternalEvent<AggroEndedEvent>
    {
        public Entity<Sim> AggroEntity { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AggroEndedEvent GetEvent(Entity<Sim> aggroEntity)
        {
            var evt = GetEvent();
            evt.AggroEntity = aggroEntity;
            return evt;
        }

        /// <summary>
        /// Always throws; instances must not be cloned.
        /// </summary>
        public override AggroEndedEvent Clone()
        {
            // Generic cloning code receives NotSupportedException for this event instead of a
            // copy.
            throw new System.NotSupportedException("Events of this type shouldn't be cloned");
        }

        protected override void OnEventReleased()
        {
            // Setting the entity to null keeps a released instance from naming the last entity.
            AggroEntity = null;
        }
    }
}
