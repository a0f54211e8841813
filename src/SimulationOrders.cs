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
    /// The orders the game gives a unit for the AI.
    /// </summary>
    public sealed class SimulationOrders
    {
        /// <summary>
        /// The unit moves to the point attacking what it meets: its attack ability (its move
        /// ability without one) is ordered at the point.
        /// </summary>
        /// <summary>
        /// The producer produces with the ability: the ability is ordered to it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OrderProductionAbility(Entity<Sim> entity, AbilityAttributes ability, object reporter)
        {
            if (ability == null)
            {
                return;
            }
            Entity<Sim> commander = entity.TryGetComponent(out CommanderOwnership<Sim> ownership) ? ownership.CommanderEntity : entity;
            entity.SendEvent(EnqueueAbilityOrderEvent.GetEvent(commander, ability, entity, Target<Sim>.Create(entity), OrderQueueOption.Enqueue));
        }

        /// <summary>
        /// The worker harvests the resource node: its harvesting ability is ordered at the node.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OrderHarvestResource(Entity<Sim> entity, Entity<Sim> resource, AbilityAttributes ability, object reporter)
        {
            if (ability == null || !resource.IsValid)
            {
                return;
            }
            Entity<Sim> commander = entity.TryGetComponent(out CommanderOwnership<Sim> ownership) ? ownership.CommanderEntity : entity;
            entity.SendEvent(EnqueueAbilityOrderEvent.GetEvent(commander, ability, entity, Target<Sim>.Create(resource), OrderQueueOption.ClearAndEnqueue));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OrderAttackMove(Entity<Sim> unit, Vector3 point, object reporter)
        {
            AbilityAttributes ability = AIGroupService.FindAbilityOfType(unit, AbilityType.Attack) ?? AIGroupService.FindAbilityOfType(unit, AbilityType.Move);
            if (ability == null)
            {
                return;
            }
            Entity<Sim> commander = unit.TryGetComponent(out CommanderOwnership<Sim> ownership) ? ownership.CommanderEntity : unit;
            unit.SendEvent(EnqueueAbilityOrderEvent.GetEvent(commander, ability, unit, Target<Sim>.Create(point), OrderQueueOption.ClearAndEnqueue));
        }
    }
}
