/*
 * Requests production of the provider's blueprint on the principal, paid for by the executing
 * commander. Execute first requires a production component on the principal and a store on the
 * payer. It then picks the entity that should receive the request: the first entity of the
 * activation group when the principal belongs to one, otherwise the principal itself. An
 * EnqueueProductionRequestEvent with the amount and production triggers is posted only when that
 * entity is the principal.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;
using ProductionLoadoutAttributes = Carbon.Simulation.Data.ProductionLoadoutAttributes; 
using EntityType = Carbon.Core.Entities.Entity<Carbon.Simulation.Sim>;

namespace Carbon.Simulation
{
    /// <summary>
    /// Action which requests production of a blueprint on the producing entity, paid for
    /// by the executing commander
    /// </summary>
    public sealed class ProduceEntityAction : PrincipalActionBase<Data.ProduceEntityActionProvider>
    {
        internal ProduceEntityAction(Data.ProduceEntityActionProvider actionProvider)
        : base(actionProvider)
        {
        }

        #region Action implementation

        /// <inheritdoc cref="ActionBase.OnExecute(EntityType, int, in ActionContext, ActionDependencies, ActionThread)"/>
        protected sealed override ActionResult OnExecute(EntityType principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return Execute(principal, thread.ExecutingCommander, dependencies.EntityProcess, mActionProvider.BlueprintToProduce, mActionProvider.AmountToProduce, mActionProvider.ProductionTriggers);
        }

        #endregion

        internal static new ActionResult Execute(EntityType productionOwner, EntityType payerEntity, IEventBroadcaster eventBroadcaster, EntityBlueprint blueprintToProduce, int amountToProduce, EventTriggerCollection<ProductionLoadoutAttributes.ProductionEventID, ProductionLoadoutAttributes.ProductionSimEventTrigger> actionTable)
        {
            // A missing production component on the owner, or a missing store on the payer, fails
            // the action before any event is posted.
            if (!productionOwner.HasComponent<Sim, ProductionComponent>(ProductionComponent.ComponentID))
            {
                return ActionResult.Failure;
            }

            if (!payerEntity.HasComponent<Sim, Store<Sim>>(Store<Sim>.ComponentID))
            {
                return ActionResult.Failure;
            }

            EntityType targetLocal;
            var groupOwnership = productionOwner.GetComponent<Sim, ActivationGroupOwnershipComponent>(ActivationGroupOwnershipComponent.ComponentID);

            if (groupOwnership != null)
            {
                // Route to the focused entity of the group
                var activationGroup = groupOwnership.GroupEntity.GetComponent<Sim, ActivationGroupComponent>(ActivationGroupComponent.ComponentID);
                // Index 0 of the group is taken as the receiving entity. If every group member
                // runs this action, only that member posts, so the group queues the production
                // once rather than once per member.
                targetLocal = activationGroup.Entities[0];
            }
            else
            {
                // Route directly to this
                targetLocal = productionOwner;
            }

            // Group members other than the first fall through without posting but still return
            // Success.
            if (targetLocal == productionOwner)
            {
                eventBroadcaster.Post(EnqueueProductionRequestEvent.GetEvent(targetLocal, payerEntity, blueprintToProduce, amountToProduce, actionTable));
            }

            return ActionResult.Success;
        }
    }
}
