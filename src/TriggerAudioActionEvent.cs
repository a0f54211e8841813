/*
 * A pooled external event that carries an entity and a WwiseShortID naming the audio event to
 * trigger for it. GetEvent fills it from the pool or from a new object, Clone builds a copy
 * through GetEvent, and OnEventReleased resets both fields.
 */
#region

using Carbon.Audio;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation;

#endregion

namespace Carbon.Simulation
{
    public sealed class TriggerAudioActionEvent : ExternalEvent<TriggerAudioActionEvent>
    {
        /// <summary>
        /// Runs once, before the type is first used, so pool setup happens before any GetEvent
        /// call.
        /// </summary>
        static TriggerAudioActionEvent()
        {
            InitialiseEventPool();
            EnableFilterCheck();
        }

        public Entity<Sim> Entity { get; private set; }

        public WwiseShortID WwiseEvent { get; private set; }

        public override TriggerAudioActionEvent Clone()
        {
            return GetEvent(Entity, WwiseEvent);
        }

        public static TriggerAudioActionEvent GetEvent(Entity<Sim> entity, WwiseShortID wwiseEvent)
        {
            if (!CheckCanUseCachedEvent())
                return new TriggerAudioActionEvent { Entity = entity, WwiseEvent = wwiseEvent };

            var evt = RequestNewEvent();
            evt.Entity = entity;
            evt.WwiseEvent = wwiseEvent;

            return evt;
        }

        protected override void OnEventReleased()
        {
            Entity = default;
            WwiseEvent = default;
        }
    }
}
