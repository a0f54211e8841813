/*
 * Moves attachments along with their parent and detaches entities that shut down. All of the work
 * happens in event handlers. A position change on an entity with an attachment list places each
 * live attachment at the parent's position plus its offset, and may queue a follow-up position
 * event for each moving attachment. That follow-up event re-enters the same handler, so
 * attachments of attachments follow as well. The broadcaster is held only between OnInitialize and
 * OnShutdown.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Keeps entities with a <see cref="AttachmentComponent"/> at the position of the entity they are attached to.
    /// </summary>
    public sealed class AttachmentProcessor : SimProcessorBase
    {
        /// <summary>
        /// Set from the entity process in OnInitialize and nulled in OnShutdown; both handlers
        /// queue their events through it.
        /// </summary>
        IEventBroadcaster mEventBroadcaster;

        #region // Processer Interface //

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.AddHandler<PositionChangedEvent>(PositionChangedEventHandler);
            entityProcess.AddHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            mEventBroadcaster = entityProcess;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<PositionChangedEvent>(PositionChangedEventHandler);
            entityProcess.RemoveHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            mEventBroadcaster = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord) { }

        #endregion // Processer Interface //

        #region // Event Handlers //

        [MethodImpl(MethodImplOptions.NoInlining)]
        void PositionChangedEventHandler(PositionChangedEvent ev)
        {
            if (!ev.Entity.IsAlive || !ev.Entity.HasComponent<AttachmentCollectionComponent<Sim>>())
            {
                return;
            }

            // Only position changes ask for follow-up position events for moving attachments.
            UpdateAttachmentsPosition(ev.Entity, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            // Acts only on the move into Shutdown, and only for a valid, still-alive entity with
            // an AttachmentComponent. An entity that only holds an attachment list is not detached
            // here.
            if (ev.NewStage != EntityLifetimeStage.Shutdown ||
                !ev.UpdatedEntity.IsValid || !ev.UpdatedEntity.IsAlive ||
                !ev.UpdatedEntity.HasComponent<AttachmentComponent>())
            {
                return;
            }

            // Detach queues an EntityDetachedEvent through the same broadcaster.
            AttachmentHelpers.Detach(ev.UpdatedEntity, mEventBroadcaster);
        }

        #endregion // Event Handlers //

        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateAttachmentsPosition(Entity<Sim> entity, bool notifyPres)
        {
            var attachmentCollection = entity.GetComponentUnchecked<AttachmentCollectionComponent<Sim>>();
            // Count is read once; the loop neither adds nor removes entries.
            var minAttachments = attachmentCollection.Attachments.Count;

            for (int i = 0; i < minAttachments; ++i)
            {
                var attachment = attachmentCollection.Attachments[i];
                if (!attachment.IsAlive || !attachment.HasComponent<AttachmentComponent>())
                {
                    continue;
                }

                var attachmentComponent = attachment.GetComponentUnchecked<AttachmentComponent>();
                // GetComponentUnchecked assumes that every live attachment with an
                // AttachmentComponent also has a PositionComponent.
                var positionComponent = attachment.GetComponentUnchecked<PositionComponent>();

                // Example: a parent at (10, 0, 5) with an offset of (1, 2, 0) puts the attachment
                // at (11, 2, 5).
                positionComponent.Position3 = entity.GetComponentUnchecked<PositionComponent>().Position3 + attachmentComponent.Offset;

                // A follow-up event is sent only when notifyPres is set and the attachment has a
                // nonzero velocity. An attachment that has no VelocityComponent, or is standing
                // still, is moved without an event.
                if (notifyPres &&
                    attachment.TryGetComponent(out VelocityComponent velocity) && velocity.Velocity3 != Vector3.Zero)
                {
                    // The queued event comes back to PositionChangedEventHandler, which then moves
                    // this attachment's own attachments.
                    mEventBroadcaster.Enqueue(PositionChangedEvent.GetEvent(attachment, positionComponent.Position3));
                }
            }
        }
    }
}
