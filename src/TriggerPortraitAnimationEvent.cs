/*
 * A pooled external event that carries an entity and a PortraitAnimationTriggerType. GetEvent
 * fills it, Clone copies it through GetEvent, and OnEventReleased resets it.
 */
#region

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

#endregion

namespace Carbon.Simulation
{
    public sealed class TriggerPortraitAnimationEvent : ExternalEvent<TriggerPortraitAnimationEvent>
    {
        static TriggerPortraitAnimationEvent()
        {
            InitialiseEventPool();
            EnableFilterCheck();
        }

        public Entity<Sim> Entity { get; private set; }

        public PortraitAnimationTriggerType TriggerType { get; private set; }

        public override TriggerPortraitAnimationEvent Clone()
        {
            return GetEvent(Entity, TriggerType);
        }

        public static TriggerPortraitAnimationEvent GetEvent(Entity<Sim> entity, PortraitAnimationTriggerType triggerType)
        {
            // When the cache can't be used, a new object is returned. Otherwise RequestNewEvent
            // supplies the instance and both fields are overwritten.
            if (!CheckCanUseCachedEvent())
                return new TriggerPortraitAnimationEvent { Entity = entity, TriggerType = triggerType };

            var evt = RequestNewEvent();
            evt.Entity = entity;
            evt.TriggerType = triggerType;

            return evt;
        }

        protected override void OnEventReleased()
        {
            Entity = default;
            TriggerType = default;
        }
    }
}
