/*
 * Sets the rally point on the principal's production component from the accessory target and
 * broadcasts the change. Execute fails when the principal has no production component, or when a
 * non-empty accessory is not valid. A target on the producer itself clears the rally point to
 * SimTarget.None. Any other target becomes the new rally point, and an AssignRallyPointEvent is
 * posted.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;
using EntityType = Carbon.Core.Entities.Entity<Carbon.Simulation.Sim>;
using SimTarget = Carbon.Simulation.Target<Carbon.Simulation.Sim>;

namespace Carbon.Simulation
{
    /// <summary>
    /// Action which assigns the rally point of a producing entity, clearing it when the
    /// entity targets itself
    /// </summary>
    public sealed class RallyPointAction : AccessoryActionBase<Data.RallyPointActionProvider>
    {
        public RallyPointAction(Data.RallyPointActionProvider actionProvider)
        : base(actionProvider, true)
        {
        }

        #region Action implementation

        /// <inheritdoc cref="ActionBase.OnExecute(EntityType, int, in ActionContext, ActionDependencies, ActionThread)"/>
        protected sealed override ActionResult OnExecute(EntityType principal, SimTarget accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return Execute(principal, accessory, dependencies.EntityProcess);
        }

        #endregion

        public static ActionResult Execute(EntityType productionOwner, SimTarget accessory, IEventBroadcaster eventBroadcaster)
        {
            var productionComponent = productionOwner.GetComponent<Sim, ProductionComponent>(ProductionComponent.ComponentID);

            if (productionComponent == null)
            {
                return ActionResult.Failure;
            }
            
            // SimTarget.None passes this check, so an empty accessory does not fail; it becomes
            // the new rally point, which clears it.
            if (accessory != SimTarget.None && accessory.TargetIsValid == false)
            {
                return ActionResult.Failure;
            }

            SimTarget newRallyPoint;

            // Pointing the rally target at the producing entity itself is treated as a request to
            // clear the rally point.
            if (accessory.UseTargetEntity && accessory.TargetEntity == productionOwner)
            {
                newRallyPoint = SimTarget.None;
            }
            else
            {
                newRallyPoint = accessory;
            }

            // Update the rally point and broadcast update
            productionComponent.RallyPoint = newRallyPoint;
            eventBroadcaster.Post(Simulation.AssignRallyPointEvent.GetEvent(productionOwner, newRallyPoint));
            return ActionResult.Success;
        }
    }
}
