using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// What the group behaviour does with a unit: records changes of its attributes, and gives it
    /// move orders.
    /// </summary>
    public static class GroupBehaviorEntityExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OnAttributesChanged<TAttributes>(this Entity<Sim> entity, EventBase cause)
        {
            Collection<Type> changed = entity.GetOrAdd<AttributeChangesComponent>().Changed;
            if (!changed.Contains(typeof(TAttributes)))
            {
                changed.Add(typeof(TAttributes));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterChangedAttributesForConsistencyCheck<TAttributes>(this Entity<Sim> entity, EventBase cause)
        {
            Collection<Type> registered = entity.GetOrAdd<AttributeChangesComponent>().Registered;
            if (!registered.Contains(typeof(TAttributes)))
            {
                registered.Add(typeof(TAttributes));
            }
        }

        /// <summary>
        /// The unit's current move order (and its guidance) is dropped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearCurrentOrder(this Entity<Sim> entity)
        {
            entity.Remove<MovementOrder>();
            entity.Remove<GuidedPathfindingOrderComponent>();
        }

        /// <summary>
        /// The unit takes the order: its move ability is ordered at the order's point (in place of
        /// its orders), and the unit keeps the order; the unit is returned as the order's holder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Entity<Sim> AssignOrder(this Entity<Sim> entity, MovementOrder order)
        {
            entity.Remove<MovementOrder>();
            entity.AddComponent(order);
            AbilityAttributes move = AIGroupService.FindAbilityOfType(entity, AbilityType.Move);
            if (move != null)
            {
                Entity<Sim> commander = entity.TryGetComponent(out CommanderOwnership<Sim> ownership) ? ownership.CommanderEntity : entity;
                entity.SendEvent(EnqueueAbilityOrderEvent.GetEvent(commander, move, entity, Target<Sim>.Create(order.TargetPoint), OrderQueueOption.ClearAndEnqueue));
            }
            return entity;
        }

        /// <summary>
        /// The order's holder takes the component (in place of one it had).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddToGroup<TComponent, TGroup>(this Entity<Sim> entity, TComponent component) where TComponent : class
        {
            entity.Remove<TComponent>();
            entity.AddComponent(component);
        }
    }
}
