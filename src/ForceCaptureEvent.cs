namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Events.Systems;

    /// <summary>
    /// The event that captures a capturable for a player upon request.
    /// </summary>
    public sealed class ForceCaptureEvent : SynchronousEvent<ForceCaptureEvent>
    {
        private Entity<Sim> mCapturableEntity;
        private Entity<Sim> mCapturingCommander;

        /// <summary>
        /// The entity to capture.
        /// </summary>
        public Entity<Sim> CapturableEntity { [MethodImpl(MethodImplOptions.NoInlining)] get { return mCapturableEntity; } [MethodImpl(MethodImplOptions.NoInlining)] set { mCapturableEntity = value; } }
        /// <summary>
        /// The commander that captures the entity.
        /// </summary>
        public Entity<Sim> CapturingCommander { [MethodImpl(MethodImplOptions.NoInlining)] get { return mCapturingCommander; } [MethodImpl(MethodImplOptions.NoInlining)] set { mCapturingCommander = value; } }

        /// <summary>
        /// Event factory method.
        /// </summary>
        /// <param name="capturableEntity">The entity to capture.</param>
        /// <param name="capturingCommander">The commander that captures the entity.</param>
        /// <returns>The event.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ForceCaptureEvent GetEvent(Entity<Sim> capturableEntity, Entity<Sim> capturingCommander)
        {
            // Backing fields are set directly, skipping the property setters; the result is the
            // same.
            ForceCaptureEvent ev = Pool.GetEvent();
            ev.mCapturableEntity = capturableEntity;
            ev.mCapturingCommander = capturingCommander;
            return ev;
        }

        /// <summary>
        /// Clearing both references on release keeps a reused pooled event from naming the previous
        /// capturable or commander.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            mCapturableEntity = null;
            mCapturingCommander = null;
        }
    }
}
