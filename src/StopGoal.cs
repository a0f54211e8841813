using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

    /// <summary>
    /// Shared goal instance that stops the unit. Tick is left empty, so the goal simply stays
    /// active.
    /// </summary>
    public sealed class StopGoal : SingletonGoalBase<StopGoal>
    {

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Drops the pending move order and the current movement rather than adding any.
            StopMoving(entity, entityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Tick(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
        }

        /// <summary>
        /// The entity's move order still waiting is dropped (its callback hears it was
        /// interrupted) and a mover goes idle with zero velocity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StopMoving(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            MoveOrderPayload pendingOrder = entity.GetComponent<MoveOrderPayload>();
            if (pendingOrder != null)
            {
                entity.RemoveComponent<MoveOrderPayload>();
                pendingOrder.OnExitingCallback?.Invoke(entity, GoalResult.Interrupted);
                pendingOrder.Release();
            }

            if (entity.HasComponent<MovementStateComponent>())
            {
                MovementStateComponent.SetToIdleWithZeroVelocity(entity, entityProcess);
            }
        }
    }
}
