/*
 * Holds the action that cancels an entity's construction. OnExecute and the static Execute both
 * return ActionResult.Succeeded without reading their arguments. Execute takes the entity under
 * construction and the entity process.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Utility.Profiler;
using Carbon.Core.Pathfinding;
using Carbon.Simulation.Data;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Grid;
using Carbon.Core.Special;

namespace Carbon.Simulation
{
    /// <summary>
    /// Cancels the construction of an entity
    /// </summary>
    public sealed class CancelConstructionAction : PrincipalActionBase<CancelConstructionActionProvider>
    {
        protected sealed override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return ActionResult.Succeeded;
        }

        /// <summary>
        /// Returns Succeeded for any entity and process passed in, including ones not under
        /// construction.
        /// </summary>
        public static ActionResult Execute(Entity<Sim> entityInConstruction, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            return ActionResult.Succeeded;
        }
    }
}
