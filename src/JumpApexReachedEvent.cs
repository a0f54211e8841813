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

        // The one shared instance that every GetEvent hands out.
        private static readonly JumpApexReachedEvent Instance;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static JumpApexReachedEvent()
        {
            Instance = new JumpApexReachedEvent();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override JumpApexReachedEvent Clone()
        {
            return this;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static JumpApexReachedEvent GetEvent(Entity<Sim> jumpingEntity)
        {
            JumpApexReachedEvent theEvent = Instance;
            // Overwrites the shared instance's jumping entity on each call.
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
