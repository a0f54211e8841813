/*
 * Links and unlinks simulation entities through an AttachmentComponent on the child and an
 * AttachmentCollectionComponent on the parent, and queues an attached or detached event for each
 * change. Attach writes only the child's component; the parent's list is not touched here. Detach
 * removes the child from the parent's list with a swap-remove, clears its link and reports which
 * parent it left. DetachAll clears the link of every listed child, then empties the parent's list
 * in one step. Each public method returns early, without an event, when an entity is dead or lacks
 * the needed component.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class AttachmentHelpers
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Attach(Entity<Sim> entity, Entity<Sim> toEntity, Vector3 offset, DetachOption detachOption, IEventBroadcaster eventBroadcaster)
        {
            // All four checks must pass. A failure returns silently: no component is changed and
            // no event is queued.
            if (!entity.IsAlive || !toEntity.IsAlive || !entity.HasComponent<AttachmentComponent>() || !toEntity.HasComponent<AttachmentCollectionComponent<Sim>>())
            {
                return;
            }

            var attachment = entity.GetComponentUnchecked<AttachmentComponent>();
            attachment.AttachedTo = toEntity;
            attachment.Offset = offset;
            attachment.DetachOption = detachOption;

            // Allow the attach/detach of the same entity to occur within the same frame.
            var ev = EntityAttachedEvent.GetEvent(entity, toEntity, offset);
            eventBroadcaster.Enqueue(ev);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Detach(Entity<Sim> entity, IEventBroadcaster eventBroadcaster)
        {
            if (!entity.IsAlive || !entity.HasComponent<AttachmentComponent>())
            {
                return;
            }

            // RemoveAttachment must run first, while AttachedTo still names the parent it has to
            // search. It returns the empty handle when that parent is gone or does not list the
            // entity, and the event then carries that empty handle.
            var detachedFromEntity = RemoveAttachment(entity, eventBroadcaster);
            var attachment = entity.GetComponentUnchecked<AttachmentComponent>();
            // RemoveAttachment already clears the link on success; this line also covers its
            // early-return paths.
            attachment.AttachedTo = Entity<Sim>.Empty;

            var ev = EntityDetachedEvent.GetEvent(entity, detachedFromEntity);
            eventBroadcaster.Enqueue(ev);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DetachAll(Entity<Sim> fromEntity, IEventBroadcaster eventBroadcaster)
        {
            if (!fromEntity.IsAlive || !fromEntity.HasComponent<AttachmentCollectionComponent<Sim>>())
            {
                return;
            }

            var attachmentCollection = fromEntity.GetComponentUnchecked<AttachmentCollectionComponent<Sim>>();
            // Walks from the last item to the first. Nothing is removed inside the loop; the whole
            // list is cleared once afterwards.
            for (int i = attachmentCollection.Attachments.Count; --i >= 0;)
            {
                var attachment = attachmentCollection.Attachments.Data[i];
                // Dead or component-less entries get no event, but the Clear below still drops
                // them.
                if (!attachment.IsAlive || !attachment.HasComponent<AttachmentComponent>())
                {
                    continue;
                }

                attachment.GetComponentUnchecked<AttachmentComponent>().AttachedTo = Entity<Sim>.Empty;

                var ev = EntityDetachedEvent.GetEvent(attachment, fromEntity);
                eventBroadcaster.Enqueue(ev);
            }

            attachmentCollection.Attachments.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CanAttach(Entity<Sim> entity, Entity<Sim> toEntity)
        {
            // Runs the same four checks as the guard in Attach, so a caller can test before
            // attaching.
            return entity.IsAlive && toEntity.IsAlive
                && entity.HasComponent<AttachmentComponent>() && toEntity.HasComponent<AttachmentCollectionComponent<Sim>>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Entity<Sim> RemoveAttachment(Entity<Sim> entity, IEventBroadcaster eventBroadcaster)
        {
            var attachment = entity.GetComponentUnchecked<AttachmentComponent>();
            var attachedTo = attachment.AttachedTo;
            if (!attachedTo.IsAlive || !attachedTo.HasComponent<AttachmentCollectionComponent<Sim>>())
            {
                return Entity<Sim>.Empty;
            }

            var attachmentCollection = attachedTo.GetComponentUnchecked<AttachmentCollectionComponent<Sim>>();
            var index = attachmentCollection.Attachments.IndexOf(entity);
            if (index < 0)
            {
                return Entity<Sim>.Empty;
            }

            // Swap-remove: the last item overwrites the found slot, then the last slot is dropped,
            // so the order of the rest changes. Example: removing A from [A, B, C] leaves [C, B].
            attachmentCollection.Attachments[index] = attachmentCollection.Attachments[attachmentCollection.Attachments.Count - 1];
            attachmentCollection.Attachments.RemoveAt(attachmentCollection.Attachments.Count - 1);
            attachment.AttachedTo = Entity<Sim>.Empty;

            // The parent is returned so that Detach can name it in the detached event.
            return attachedTo;
        }
    }
}
