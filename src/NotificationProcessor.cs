using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Services;

namespace Carbon.Simulation
{
    /// <summary>
    /// Handles notifying the audio systems of any notification-able gameplay events and accompanying narration.
    /// The notifications a player hears are the ones its commander's blueprint dispatches
    /// (NotificationDispatcherAttributes): each trigger for the event whose requirement the
    /// triggering entity meets tells a NotificationRequestEvent with the trigger's notification.
    /// </summary>
    public sealed class NotificationProcessor : SimProcessorBase, IUse<RequirementValidator<Sim>>
    {
        /// <summary>
        /// Bound before OnInitialize; every handler depends on it, so subscribing must happen after
        /// this is set.
        /// </summary>
        private RequirementValidator<Sim> mRequirementValidator;

        // cached event broadcaster
        private EntityProcess<Sim, SimCreationPayload> mEventBroadcaster;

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

            // broadcaster cached for use below
            mEventBroadcaster = entityProcess;

            // for all basic trigger events, subscribe to the appropriate event
            mEventBroadcaster.AddHandler<ConstructionFinishedEvent>(ConstructionFinishedEventHandler);

            mEventBroadcaster.AddHandler<InventoryFullEvent>(InventoryFullEventHandler);

            // Subscribed with the Sim type argument; OnShutdown must unsubscribe using the same
            // closed generic type.
            mEventBroadcaster.AddHandler<TechModifiedEvent<Sim>>(TechModifiedEventHandler);
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // unsubscribe from events so memory can get cleaned up correctly
            mEventBroadcaster.RemoveHandler<ConstructionFinishedEvent>(ConstructionFinishedEventHandler);
            // The set of unsubscriptions must mirror OnInitialize exactly; a missed one keeps this
            // processor reachable through the broadcaster.
            mEventBroadcaster.RemoveHandler<InventoryFullEvent>(InventoryFullEventHandler);
            mEventBroadcaster.RemoveHandler<TechModifiedEvent<Sim>>(TechModifiedEventHandler);
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateNotification(Core.Entities.Entity<Sim> triggeringEntity, RequirementBase requirement)
        {
            // The failure reason is thrown away; only pass or fail decides whether the
            // notification plays. A trigger without a requirement always plays.
            if (requirement == null || mRequirementValidator == null)
            {
                return true;
            }
            return RequirementHelper<Sim>.CheckRequirements(mRequirementValidator, new RequirementContext<Sim>(triggeringEntity), requirement);
        }

        /// <summary>
        /// The dispatcher on the blueprint of the entity's commander (the entity itself when it is
        /// a commander); null when there is none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static NotificationDispatcherAttributes GetDispatcher(Core.Entities.Entity<Sim> triggeringEntity)
        {
            Entity<Sim> commander = triggeringEntity.Has<Commander<Sim>>()
                ? triggeringEntity
                : CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(triggeringEntity);
            if (!commander.IsValid || !commander.TryGetComponent(out EntityInitializationComponent<Sim> initialization) || initialization.Blueprint == null)
            {
                return null;
            }
            return initialization.Blueprint.FindElement<NotificationDispatcherAttributes>();
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PostNotification(Core.Entities.Entity<Sim> triggeringEntity, NotificationID notificationID)
        {
            if (notificationID != null)
            {
                mEventBroadcaster.Post(NotificationRequestEvent.GetEvent(triggeringEntity, notificationID));
            }
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateBasicNotificationEvent(Core.Entities.Entity<Sim> triggeringEntity, BasicTriggerEventID basicTriggerEventID)
        {
            var triggers = GetDispatcher(triggeringEntity)?.BasicNotifications;
            if (triggers == null)
            {
                return;
            }

            foreach (BasicNotificationEventTrigger trigger in triggers.Items)
            {
                if (!trigger.EventID.Equals(basicTriggerEventID) || !ValidateNotification(triggeringEntity, trigger.Requirement?.Resolved))
                {
                    continue;
                }
                PostNotification(triggeringEntity, trigger.ID?.Resolved);
            }
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateInventoryNotificationEvent(
            Core.Entities.Entity<Sim> triggeringEntity, 
            InventoryTriggerEventID inventoryTriggerEventID,
            InventoryAttributes inventoryAttributes)
        {
            var triggers = GetDispatcher(triggeringEntity)?.InventoryNotifications;
            if (triggers == null)
            {
                return;
            }

            // Each payload names the inventory it is for, so one trigger can play a different
            // notification per inventory.
            foreach (InventoryNotificationEventTrigger trigger in triggers.Items)
            {
                if (!trigger.EventID.Equals(inventoryTriggerEventID) || !ValidateNotification(triggeringEntity, trigger.Requirement?.Resolved))
                {
                    continue;
                }
                foreach (InventoryNotificationPayload payload in trigger.InventoryNotifications)
                {
                    if (payload.Inventory?.Resolved == inventoryAttributes)
                    {
                        PostNotification(triggeringEntity, payload.ID?.Resolved);
                    }
                }
            }
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateTechNotificationEvent(
            Core.Entities.Entity<Sim> triggeringEntity, 
            TechTriggerEventID techTriggerNotificationEventID, 
            TechAttributes techAttributes)
        {
            var triggers = GetDispatcher(triggeringEntity)?.TechNotifications;
            if (triggers == null)
            {
                return;
            }

            // Tech notifications name the tech they are for, so listeners can tell what changed.
            foreach (TechNotificationEventTrigger trigger in triggers.Items)
            {
                if (!trigger.EventID.Equals(techTriggerNotificationEventID) || !ValidateNotification(triggeringEntity, trigger.Requirement?.Resolved))
                {
                    continue;
                }
                foreach (TechNotificationPayload payload in trigger.TechNotifications)
                {
                    if (payload.Tech?.Resolved == techAttributes)
                    {
                        PostNotification(triggeringEntity, payload.ID?.Resolved);
                    }
                }
            }
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConstructionFinishedEventHandler(ConstructionFinishedEvent ev)
        {
            // The entity that finished construction becomes the entity that triggers the
            // notification.
            CreateBasicNotificationEvent(ev.ConstructedEntity, BasicTriggerEventID.OnEntityFinishedConstruction);
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InventoryFullEventHandler(InventoryFullEvent ev)
        {
            CreateInventoryNotificationEvent(
                ev.InventoryOwner,
                InventoryTriggerEventID.OnInventoryFull,
                ev.InventoryID);
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TechModifiedEventHandler(TechModifiedEvent<Sim> ev)
        {
            // Only added and removed tech has a notification.
            switch (ev.TechModifyOperation)
            {
                case ModificationOperation.Add:
                    CreateTechNotificationEvent(ev.TechOwner, TechTriggerEventID.OnTechAdded, ev.TechAttributes);
                    break;
                case ModificationOperation.Remove:
                    CreateTechNotificationEvent(ev.TechOwner, TechTriggerEventID.OnTechRemoved, ev.TechAttributes);
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RequirementValidator<Sim>>.Bind(RequirementValidator<Sim> service) => mRequirementValidator = service;

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RequirementValidator<Sim>>.Unbind(RequirementValidator<Sim> service) => mRequirementValidator = null;
    }
}
