/*
 * External event announcing the original owner assigned to a capturable entity. GetEvent fills the
 * capturable entity and the owner, Clone copies both into another instance taken from the
 * parameterless GetEvent, and release resets both to Entity<Sim>.Null.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;

    public sealed class CapturableOriginalOwnerAssignedEvent : ExternalEvent<CapturableOriginalOwnerAssignedEvent>
    {
        #region methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        static CapturableOriginalOwnerAssignedEvent() { }

        public override CapturableOriginalOwnerAssignedEvent Clone()
        {
            // The clone carries exactly these two entities and nothing else.
            var clone = GetEvent();
            clone.CapturableEntity = CapturableEntity;
            clone.OriginalOwner = OriginalOwner;
            return clone;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CapturableOriginalOwnerAssignedEvent GetEvent
        (
            Entity<Sim> capturableEntity,
            Entity<Sim> originalOwner
        )
        {
            var ev = GetEvent();
            
            ev.CapturableEntity = capturableEntity;
            ev.OriginalOwner = originalOwner;

            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            base.OnEventReleased();
            // Cleared on release so a reused instance refers to no entity until GetEvent sets it
            // again.
            CapturableEntity = Entity<Sim>.Null;
            OriginalOwner = Entity<Sim>.Null;
        }
        #endregion // methods

        #region properties
        #region serializable properties
        /// <summary>
        /// Private setters: only GetEvent, Clone and the release hook write these values.
        /// </summary>
        public Entity<Sim> CapturableEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
        
        public Entity<Sim> OriginalOwner
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
        #endregion // serializable properties
        #endregion // properties
    }
}
