/*
 * Carries the data of one return-to-base order as a synchronous event: the controls that issued
 * it, the entity ordered, the target entity, and the two flags Clear and AddToFront. The
 * parameterless constructor leaves every field at its default for callers that fill the fields
 * afterwards, while the other constructor sets all five.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A person's unit is ordered back to base at the target entity.
    /// </summary>
    public sealed class UserEntityReturnToBaseEvent : SynchronousEvent<UserEntityReturnToBaseEvent>
    {
        public Entity<Sim> OrderingControls;
        public Entity<Sim> Entity;
        public Entity<Sim> TargetEntity;
        public bool Clear;
        public bool AddToFront;

        public UserEntityReturnToBaseEvent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserEntityReturnToBaseEvent(Entity<Sim> orderingControls, Entity<Sim> entity, Entity<Sim> targetEntity, bool clear, bool addToFront)
        {
            OrderingControls = orderingControls;
            Entity = entity;
            TargetEntity = targetEntity;
            Clear = clear;
            AddToFront = addToFront;
        }
    }
}
