/*
 * Idle goal that finishes as soon as it gets control: Enter, ExitSubGoal and every Tick each post
 * an EntityGoalCompletedEvent with GoalResult.Complete for the entity.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class IdleGoal : SingletonGoalBase<IdleGoal>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ShouldExitIfNotLast(Entity<Sim> entity)
        {
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.Post(EntityGoalCompletedEvent.GetEvent(entity, GoalResult.Complete));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ExitSubGoal(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.Post(EntityGoalCompletedEvent.GetEvent(entity, GoalResult.Complete));
        }

        /// <summary>
        /// Posted on each tick the goal stays current, so a listener may hear Complete more than
        /// once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Tick(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.Post(EntityGoalCompletedEvent.GetEvent(entity, GoalResult.Complete));
        }
    }
}
