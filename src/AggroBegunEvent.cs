/*
 * An external event naming the entity whose aggro began. The factory fills it, release clears it,
 * and cloning is refused.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// Announces that the entity's aggro began.
    /// </summary>
    public sealed class AggroBegunEvent : ExternalEvent<AggroBegunEvent>
    {
        public Entity<Sim> AggroEntity { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AggroBegunEvent GetEvent(Entity<Sim> aggroEntity)
        {
            var evt = GetEvent();
            evt.AggroEntity = aggroEntity;
            return evt;
        }

        /// <summary>
        /// Always throws; instances must not be cloned.
        /// </summary>
        public override AggroBegunEvent Clone()
        {
            // Any code that clones events generically gets NotSupportedException for this type, so
            // that code must not reach this type.
            throw new System.NotSupportedException("Events of this type shouldn't be cloned");
        }

        protected override void OnEventReleased()
        {
            // Null is the cleared value here, while some other events reset to Entity<Sim>.None or
            // Invalid instead.
            AggroEntity = null;
        }
    }
}
