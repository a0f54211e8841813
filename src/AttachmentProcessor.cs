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
        IEventBroadcaster mEventBroadcaster;

        #region // Processer Interface //

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var eventBroadcaster = entityProcess.GetEventBroadcaster();
            eventBroadcaster?.Subscribe<PositionChangedEvent>(PositionChangedEventHandler);
            eventBroadcaster?.Subscribe<MoveStateUpdateEvent>(MoveStateUpdateEventHandler);
            eventBroadcaster?.Subscribe<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            // Kept so that handlers can queue events.
            mEventBroadcaster = entityProcess.GetEventBroadcaster();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var eventBroadcaster = entityProcess.GetEventBroadcaster();
            eventBroadcaster?.Unsubscribe<PositionChangedEvent>(PositionChangedEventHandler);
            eventBroadcaster?.Unsubscribe<MoveStateUpdateEvent>(MoveStateUpdateEventHandler);
            eventBroadcaster?.Unsubscribe<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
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

            // Only position changes ask for follow-up position events for moving attachments;
            // move-state updates reposition silently.
            UpdateAttachmentsPosition(ev.Entity, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void MoveStateUpdateEventHandler(MoveStateUpdateEvent ev)
        {
            if (!ev.Entity.IsAlive || !ev.Entity.HasComponent<AttachmentCollectionComponent<Sim>>())
            {
                return;
            }

            UpdateAttachmentsPosition(ev.Entity, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            if (ev.LifetimeStage != EntityLifetimeStage.Released ||
                !ev.Entity.IsValid() || !ev.Entity.IsAlive ||
                !ev.Entity.HasComponent<AttachmentComponent>())
            {
                return;
            }

            AttachmentHelpers.Detach(ev.Entity, mEventBroadcaster);
        }

        #endregion // Event Handlers //

        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateAttachmentsPosition(Entity<Sim> entity, bool notifyPres)
        {
            var attachmentCollection = entity.GetComponentUnchecked<AttachmentCollectionComponent<Sim>>();
            var minAttachments = attachmentCollection.Attachments.Count;

            // The count is read once. Attachments added while the loop runs are not visited, and
            // they must not be removed while it runs.
            for (int i = 0; i < minAttachments; ++i)
            {
                var attachment = attachmentCollection.Attachments[i];
                if (!attachment.IsAlive || !attachment.HasComponent<AttachmentComponent>())
                {
                    continue;
                }

                var attachmentComponent = attachment.GetComponentUnchecked<AttachmentComponent>();
                var positionComponent = attachment.GetComponentUnchecked<PositionComponent>();

                positionComponent.Position = entity.GetComponentUnchecked<PositionComponent>().Position + attachmentComponent.Offset;

                if (notifyPres &&
                    attachment.GetComponent<MobileConfiguredPhysicsComponent>().MoveState != EntityMoveState.None)
                {
                    // The queued event lets attachments of this attachment follow in turn.
                    mEventBroadcaster.Enqueue(PositionChangedEvent.GetEvent(attachment));
                }
            }
        }
    }
}
