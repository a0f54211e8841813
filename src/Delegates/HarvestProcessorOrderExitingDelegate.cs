/*
 * Pooled callback run when a harvest processor order exits. It keeps no state, and it clears
 * HasGoal on the harvester's HarvesterSimComponent whatever the goal result was.
 */
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.Delegates
{
    /// <summary>
    /// Delegate that is invoked when a harvest processor order exits.
    /// </summary>
    public sealed class HarvestProcessorOrderExitingDelegate : PooledDelegateBase<HarvestProcessorOrderExitingDelegate>, IActionDelegate<Entity<Sim>, GoalResult>, IReleasable
    {
        /// <summary>
        /// Nothing to reset, because the delegate has no fields.
        /// </summary>
        protected override void OnPoolObjectReleased()
        {
        }

        public void Execute(Entity<Sim> harvester, GoalResult result)
        {
            // The harvester must carry this component; the result is used without a null check.
            var harvesterComponent = harvester.GetComponent<Sim, HarvesterSimComponent>(HarvesterSimComponent.ComponentID);
            harvesterComponent.HasGoal = false;
        }
    }
}
