namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Events.Systems;

    /// <summary>
    /// An event for events that subscribe to the EntitiesModifiedEvent and want
    /// to be notified specifically when capturables have been modified.
    /// </summary>
    public sealed class CapturableEntitiesModifiedEvent : SynchronousEvent<CapturableEntitiesModifiedEvent>
    {
        private Entity<Sim> mCapturingEntity, mTriggerVolumeOwner, mCapturableEntity;
        private string mTriggerVolumeName;
        private ModificationOperation mOperation;

        /// <summary>
        /// The entity that is doing the capturing.
        /// </summary>
        public Entity<Sim> CapturingEntity { [MethodImpl(MethodImplOptions.NoInlining)] get { return mCapturingEntity; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mCapturingEntity = value; } }
        /// <summary>
        /// The entity that owns the trigger volume.
        /// </summary>
        public Entity<Sim> TriggerVolumeOwner { [MethodImpl(MethodImplOptions.NoInlining)] get { return mTriggerVolumeOwner; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mTriggerVolumeOwner = value; } }
        /// <summary>
        /// The entity that is being captured.
        /// </summary>
        public Entity<Sim> CapturableEntity { [MethodImpl(MethodImplOptions.NoInlining)] get { return mCapturableEntity; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mCapturableEntity = value; } }
        /// <summary>
        /// The name of the trigger volume.
        /// </summary>
        public string TriggerVolumeName { [MethodImpl(MethodImplOptions.NoInlining)] get { return mTriggerVolumeName; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mTriggerVolumeName = value; } }
        /// <summary>
        /// Operation type for this node.
        /// </summary>
        public ModificationOperation Operation { [MethodImpl(MethodImplOptions.NoInlining)] get { return mOperation; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mOperation = value; } }

        /// <summary>
        /// Event factory method.
        /// </summary>
        /// <returns>The event.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CapturableEntitiesModifiedEvent GetEvent(Entity<Sim> capturingEntity, Entity<Sim> triggerVolumeOwner, Entity<Sim> capturableEntity, string triggerVolumeName, ModificationOperation operation)
        {
            // The instance is pooled; all five fields are overwritten here, so no earlier values
            // survive into the new use.
            CapturableEntitiesModifiedEvent ev = Pool.GetEvent();
            ev.CapturingEntity = capturingEntity;
            ev.TriggerVolumeOwner = triggerVolumeOwner;
            ev.CapturableEntity = capturableEntity;
            ev.TriggerVolumeName = triggerVolumeName;
            ev.Operation = operation;
            return ev;
        }

        /// <summary>
        /// Operation is not reset on release; it stays at its last value until GetEvent overwrites
        /// it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // References are dropped so a pooled instance holds no entities or names after
            // release.
            CapturingEntity = null;
            TriggerVolumeOwner = null;
            CapturableEntity = null;
            TriggerVolumeName = null;
        }
    }
}
