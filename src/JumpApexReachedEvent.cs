/*
 * An external event naming the entity whose jump reached its apex. Each GetEvent call reserves an
 * event from the base class and fills it, Clone builds a fresh event with the same entity, and
 * release clears the entity.
 */
using Carbon.Core.Components;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Globalization.Localization;
using Carbon.Core.Numerics;
using Carbon.Core.Pooling;
using Carbon.Core.Utils;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class JumpApexReachedEvent : ExternalEvent<JumpApexReachedEvent>
    {
        #region JumpApexReachedEvent
        public Entity<Sim> JumpingEntity { get; private set; }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override JumpApexReachedEvent Clone()
        {
            // Goes through GetEvent, so the copy is a separately reserved event rather than this
            // object.
            return GetEvent(JumpingEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static JumpApexReachedEvent GetEvent(Entity<Sim> jumpingEntity)
        {
            JumpApexReachedEvent theEvent = Reserve();
            // Each call gets its own instance holding its jumping entity.
            theEvent.JumpingEntity = jumpingEntity;

            return theEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            JumpingEntity = null;
        }
    }
}
