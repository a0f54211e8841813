/*
 * Pooled external event that carries the entity of a created payload. GetEvent reserves and fills
 * an instance, and release clears the entity back to None.
 */
using System;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public class PayloadCreatedEvent : ExternalEvent<PayloadCreatedEvent>
    {
        //--------------------------------------PROPERTIES--------------------------------------

        public Entity<Sim> Payload { get; private set; }

        //--------------------------------------CONSTANTS----------------------------

        static PayloadCreatedEvent()
        {
            // This static constructor sets the pool up once, before the type is first used.
            InitializePool(20);
        }

        //--------------------------------------CONSTRUCTORS------------------------------------

        [Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public PayloadCreatedEvent() { }

        //--------------------------------------PUBLIC METHODS--------------------------------------

        public override PayloadCreatedEvent Clone()
        {
            // Clone reserves a separate pooled instance with the same payload rather than sharing
            // this one.
            return GetEvent(Payload);
        }

        public static PayloadCreatedEvent GetEvent(Entity<Sim> payload)
        {
            var instance = Reserve();
            instance.Payload = payload;
            return instance;
        }

        protected override void OnEventReleased()
        {
            Payload = Entity<Sim>.None;
        }
    }
}
