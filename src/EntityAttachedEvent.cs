/*
 * Pooled external event that carries the attached entity, the entity it was attached to and the
 * offset. The static constructor creates the pool. GetEvent reserves an instance and sets all
 * three values, and Clone builds a new instance through GetEvent. OnEventReleased resets the
 * values when the instance goes back to the pool.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    public sealed class EntityAttachedEvent : ExternalEvent<EntityAttachedEvent>
    {
        /// <summary>
        /// Backing fields for the event parameters; they are written only through the private
        /// setters inside GetEvent and OnEventReleased.
        /// </summary>
        Entity<Sim> attachment;
        Entity<Sim> attachedTo;
        Vector3 offset;

        #region // Event Parameters //

        public Entity<Sim> Attachment
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => attachment;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => attachment = value;
        }

        public Entity<Sim> AttachedTo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => attachedTo;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => attachedTo = value;
        }

        public Vector3 Offset
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => offset;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => offset = value;
        }

        #endregion // Event Parameters //

        #region // Pool Interface //

        [MethodImpl(MethodImplOptions.NoInlining)]
        static EntityAttachedEvent()
        {
            // A static constructor runs once, before the type is first used, so the pool exists
            // before the first GetEvent call.
            sPool = new StackPool<EntityAttachedEvent>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EntityAttachedEvent Clone()
        {
            // The clone is a separate pooled instance that carries the same three values.
            var evt = GetEvent(Attachment, AttachedTo, Offset);
            return evt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityAttachedEvent GetEvent(Entity<Sim> attachment, Entity<Sim> attachedTo, Vector3 offset)
        {
            var ev = Reserve();
            ev.Attachment = attachment;
            ev.AttachedTo = attachedTo;
            ev.Offset = offset;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Resetting the handles stops a pooled event from keeping references to entities
            // between uses.
            Attachment = default;
            AttachedTo = default;
            Offset = default;
        }

        #endregion // Pool Interface //
    }
}
