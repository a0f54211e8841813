/*
 * Pooled external event that names the detached entity and the entity it left. The second value is
 * the empty handle when the detach could not find a parent that listed the entity. Its pool works
 * like that of the attached event: the static constructor creates it, GetEvent fills an instance,
 * and OnEventReleased resets both handles.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    public sealed class EntityDetachedEvent : ExternalEvent<EntityDetachedEvent>
    {
        Entity<Sim> attachment;
        Entity<Sim> attachedTo;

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


        #endregion // Event Parameters //

        #region // Pool Interface //

        [MethodImpl(MethodImplOptions.NoInlining)]
        static EntityDetachedEvent()
        {
            sPool = new StackPool<EntityDetachedEvent>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EntityDetachedEvent Clone()
        {
            // Reserves a new pooled instance with the same two handles.
            var evt = GetEvent(Attachment, AttachedTo);
            return evt;
        }

        /// <summary>
        /// The parameter names differ from the properties: entity becomes Attachment and toEntity
        /// becomes AttachedTo.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityDetachedEvent GetEvent(Entity<Sim> entity, Entity<Sim> toEntity)
        {
            var ev = Reserve();
            ev.Attachment = entity;
            ev.AttachedTo = toEntity;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Clears both handles so that a recycled event holds no entity references.
            Attachment = default;
            AttachedTo = default;
        }

        #endregion // Pool Interface //
    }
}
