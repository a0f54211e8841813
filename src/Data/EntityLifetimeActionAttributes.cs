/*
 * Maps entity lifetime stages to trigger entries through an EventTriggerCollection keyed by
 * EntityLifetimeStage. Each entry is the nested EntityLifetimeSimEventTrigger, which adds a
 * completion event type to the base trigger. The constructor and the IPostProcessed.OnLoad hook
 * are both empty, so the collection field stays null until something assigns it.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Events;
using System;

namespace Carbon.Simulation.Data
{
    [AttributeType()]
    public sealed class EntityLifetimeActionAttributes : EntityBlueprintElement, IPostProcessed
    {
        [PropertyMetadata(true, "Event Triggers", "Triggers", "The actions to run when an entity reaches a lifetime stage")]
        public EventTriggerCollection<EntityLifetimeStage, EntityLifetimeSimEventTrigger> EventTriggers
        {
            get
            {
                return this.eventTriggers;
            }
            set
            {
                this.eventTriggers = value;
            }
        }
        /// <summary>
        /// Not initialised anywhere in this class, so the getter returns null until the setter
        /// runs.
        /// </summary>
        private EventTriggerCollection<EntityLifetimeStage, EntityLifetimeSimEventTrigger> eventTriggers;

        public EntityLifetimeActionAttributes()
        {
            
        }

        /// <summary>
        /// An explicit interface implementation, callable only through an IPostProcessed reference.
        /// Its body is empty, so post-load processing leaves this element unchanged.
        /// </summary>
        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
            
        }

        public sealed class EntityLifetimeSimEventTrigger : SimEventTriggerBase<EntityLifetimeStage>
        {
            private ActionCollectionCompletionEventType completionType;

            /// <summary>
            /// Overridden only to attach the enum view restriction. Both get and set forward to the
            /// base property unchanged.
            /// </summary>
            [RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.Include, typeof(EntityLifetimeStage), EntityLifetimeStage.None)]
            public override EntityLifetimeStage EventID
            {
                get
                {
                    return base.EventID;
                }
                set
                {
                    base.EventID = value;
                }
            }
            
            /// <summary>
            /// Carries PropertyMetadata, while the overridden EventID above gets only the view
            /// restriction here.
            /// </summary>
            [RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.Include, typeof(ActionCollectionCompletionEventType), ActionCollectionCompletionEventType.None)]
            [PropertyMetadata(true, "Completion Event Type", "Flags", "How the entity behaves when all actions in this collection are complete.")]
            public ActionCollectionCompletionEventType CompletionEventType
            {
                get
                {
                    return completionType;
                }
                set
                {
                    this.completionType = value;
                }
            }
        }
    }
}
