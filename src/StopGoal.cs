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
            // Applies the null status index, which clears the current status modifier rather than
            // adding one.
            entity.GetComponent<EntityStatusModifierComponent>().ApplyStatus(LargeHashedObject<StatusAttributes>.NULL_INDEX);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Tick(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
        }
    }
}
