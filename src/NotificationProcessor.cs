using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Processing;

namespace Carbon.Simulation
{
    /// <summary>
    /// Handles notifying the audio systems of any notification-able gameplay events and accompanying narration.
    /// </summary>
    public sealed class NotificationProcessor : SimProcessorBase
    {
        /// <summary>
        /// Built in OnInitialize; every handler depends on it, so subscribing must happen after
        /// this is set.
        /// </summary>
        private SimRequirementValidator mRequirementValidator;

        // cached event broadcaster
        private IEventBroadcaster mEventBroadcaster;

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // subscribe to events right away because narration will come from triggers that are set up in 
            // the map start scripts, which are executed before prepare fight but after constructors
            SimModule sim = entityProcess.GetNetwork<SimModule>(SimModule.sModuleName);

            // The validator must exist before any subscription, because handlers can fire as soon
            // as they are subscribed.
            mRequirementValidator = new SimRequirementValidator(sim);

            // broadcaster cached for use below
            mEventBroadcaster = entityProcess.Broadcaster;

            // for all basic trigger events, subscribe to the appropriate event
            mEventBroadcaster.Subscribe<ConstructionFinishedEvent>(ConstructionFinishedEventHandler);

            // The full and emptied events share one path, which differs only in the trigger ID.
            mEventBroadcaster.Subscribe<InventoryFullEvent>(InventoryFullEventHandler);
            mEventBroadcaster.Subscribe<InventoryEmptiedEvent>(InventoryEmptiedEventHandler);

            // Subscribed with the Sim type argument; OnShutdown must unsubscribe using the same
            // closed generic type.
            mEventBroadcaster.Subscribe<TechModifiedEvent<Sim>>(TechModifiedEventHandler);
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // unsubscribe from events so memory can get cleaned up correctly
            mEventBroadcaster.Unsubscribe<ConstructionFinishedEvent>(ConstructionFinishedEventHandler);
            // The set of unsubscriptions must mirror OnInitialize exactly; a missed one keeps this
            // processor reachable through the broadcaster.
            mEventBroadcaster.Unsubscribe<InventoryFullEvent>(InventoryFullEventHandler);
            mEventBroadcaster.Unsubscribe<InventoryEmptiedEvent>(InventoryEmptiedEventHandler);
            mEventBroadcaster.Unsubscribe<TechModifiedEvent<Sim>>(TechModifiedEventHandler);
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateNotification(Core.Entities.Entity<Sim> triggeringEntity, RequirementBase requirement)
        {
            // The failure reason is thrown away; only pass or fail decides whether the
            // notification plays.
            string failureReason;
            return mRequirementValidator.Validate(triggeringEntity, requirement, out failureReason);
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateBasicNotificationEvent(Core.Entities.Entity<Sim> triggeringEntity, BasicTriggerEventID basicTriggerEventID)
        {
            // The event is disposed once Broadcast returns, so it goes back to the pool; a
            // listener that keeps it needs to Clone it.
            using (NotificationRequestEvent notificationRequestEvent =
                NotificationRequestEvent.GetEvent(
                    triggeringEntity,
                    new BasicTriggerEventNotification(
                        basicTriggerEventID,
                        (ev) => ValidateNotification(ev.TriggeringEntity, ev.Notification.Requirement))))
            {
                // Validation is deferred: the lambda runs only when a listener calls it, and it
                // reads the entity from the event.
                mEventBroadcaster.Broadcast(notificationRequestEvent);
            }
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateInventoryNotificationEvent(
            Core.Entities.Entity<Sim> triggeringEntity, 
            InventoryTriggerEventID inventoryTriggerEventID,
            InventoryAttributes inventoryAttributes)
        {
            // Same pooling rule as for the basic notification: the event is only valid for the
            // duration of Broadcast.
            using (NotificationRequestEvent notificationRequestEvent =
                NotificationRequestEvent.GetEvent(
                    triggeringEntity,
                    new InventoryTriggerEventNotification(
                        inventoryTriggerEventID,
                        inventoryAttributes,
                        (ev) => ValidateNotification(ev.TriggeringEntity, ev.Notification.Requirement))))
            {
                mEventBroadcaster.Broadcast(notificationRequestEvent);
            }
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateTechNotificationEvent(
            Core.Entities.Entity<Sim> triggeringEntity, 
            TechTriggerEventID techTriggerNotificationEventID, 
            TechAttributes techAttributes)
        {
            // Tech notifications carry their attributes so that listeners can tell what changed.
            using (NotificationRequestEvent notificationRequestEvent =
                NotificationRequestEvent.GetEvent(
                    triggeringEntity,
                    new TechTriggerEventNotification(
                        techTriggerNotificationEventID,
                        techAttributes,
                        (ev) => ValidateNotification(ev.TriggeringEntity, ev.Notification.Requirement))))
            {
                mEventBroadcaster.Broadcast(notificationRequestEvent);
            }
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConstructionFinishedEventHandler(ConstructionFinishedEvent ev)
        {
            // The entity that finished construction becomes the entity that triggers the
            // notification.
            CreateBasicNotificationEvent(ev.Entity, BasicTriggerEventID.ConstructionFinished);
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InventoryFullEventHandler(InventoryFullEvent ev)
        {
            InventoryAttributes inventoryAttributes;
            // Assumes the entity's runtime definition is an inventory-attached one; the item type
            // is read from there.
            inventoryAttributes.ItemDefinition =
                ev.Entity.RuntimeDefinition.GetTypeSafeDefinition<InventoryAttachedRuntimeDefinition>().ItemDefinition;

            CreateInventoryNotificationEvent(
                ev.Entity,
                InventoryTriggerEventID.InventoryFilled,
                inventoryAttributes);
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InventoryEmptiedEventHandler(InventoryEmptiedEvent ev)
        {
            InventoryAttributes inventoryAttributes;
            inventoryAttributes.ItemDefinition =
                ev.Entity.RuntimeDefinition.GetTypeSafeDefinition<InventoryAttachedRuntimeDefinition>().ItemDefinition;
            
            CreateInventoryNotificationEvent(
                ev.Entity,
                InventoryTriggerEventID.InventoryEmptied,
                inventoryAttributes);
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TechModifiedEventHandler(TechModifiedEvent<Sim> ev)
        {
            // Either side may have no target, for example when one is first set or is cleared;
            // TryGetValue leaves the value null in that case.
            Tech.TargetInfo previousTargetInfo = null;
            ev.OldTargetInfo.TryGetValue(out previousTargetInfo);
            Tech.TargetInfo newTargetInfo = null;
            ev.NewTargetInfo.TryGetValue(out newTargetInfo);

            TechAttributes techAttributes;
            techAttributes.TechIndex = ev.TechTreeID.mIndex;
            // Null stands for "no target" on this side, so listeners must handle null on both
            // PreviousTargetItem and NewTargetItem.
            techAttributes.PreviousTargetItem = previousTargetInfo != null ? previousTargetInfo.mTargetItemDefinition : null;
            techAttributes.NewTargetItem = newTargetInfo != null ? newTargetInfo.mTargetItemDefinition : null;

            CreateTechNotificationEvent(
                ev.Entity,
                TechTriggerEventID.TechChanged,
                techAttributes);
        }
    }
}
