/*
 * Forwards a configured action to the commander that owns the principal entity. OnExecute unwraps
 * the provider's ActionToExecute and hands it to the static Execute. Execute resolves the owning
 * commander and fails when there is none. Otherwise it posts an EnqueueActionEvent that runs the
 * action on the commander, with an accessory derived from the owned entity.
 */
using Carbon.Core.Entities;
using EntityType = Carbon.Core.Entities.Entity<Carbon.Simulation.Sim>;

namespace Carbon.Simulation
{
    /// <summary>
    /// Action which enqueues another action on the commander owning the entity, failing
    /// if the entity has no commander
    /// </summary>
    public sealed class EntityCommanderOwnerAction : PrincipalActionBase<Data.EntityCommanderOwnerActionProvider>
    {
        internal EntityCommanderOwnerAction(Data.EntityCommanderOwnerActionProvider actionProvider)
        : base(actionProvider)
        {
        }

        #region Action implementation

        /// <inheritdoc cref="ActionBase.OnExecute(EntityType, int, in ActionContext, ActionDependencies, ActionThread)"/>
        protected sealed override ActionResult OnExecute(EntityType principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            var actionProviderBase = (ActionProviderBase)mActionProvider.ActionToExecute;
            return Execute(principal, thread, dependencies.EntityProcess, actionProviderBase.Action);
        }

        #endregion

        public static ActionResult Execute(EntityType ownedEntity, ActionThread thread, EntityProcess<Sim, SimCreationPayload> entityProcess, ActionBase actionToExecute)
        {
            var commanderEntity = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(ownedEntity);

            // An entity without an owning commander resolves to EntityType.None, and the action
            // then fails without posting any event.
            if (commanderEntity == EntityType.None)
            {
                return ActionResult.Failure;
            }

            // The accessory handed to the forwarded action comes from the owned entity, not from
            // the commander. So the commander-side action still receives context tied to the
            // entity that triggered it.
            var target = ActionHelper.GetAccessoryBasedOnEntity(ownedEntity);
            entityProcess.Post(EnqueueActionEvent.GetEvent(actionToExecute, commanderEntity, thread.ExecutingCommander, commanderEntity, ActionCollectionCompletionEventType.RemoveComponent, target, false, null, null, null));
            return ActionResult.Success;
        }
    }
}
