using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using EntityType = Carbon.Core.Entities.Entity<Carbon.Simulation.Sim>;

namespace Carbon.Simulation
{
    /// <summary>
    /// Action which enqueues another action on each commander whose diplomacy state with
    /// the principal commander passes the given filter
    /// </summary>
    public sealed class EntityCommanderAllianceAction : PrincipalActionBase<EntityCommanderAllianceActionProvider>
    {
        private const int kMaxPlayersEstimate = 8;

        /// <summary>
        /// A shared static scratch list, so this method is not reentrant and must be cleared after
        /// every use.
        /// </summary>
        private static Core.Collections.Collection<EntityType> sAllianceScratchPad = new Core.Collections.Collection<EntityType>(kMaxPlayersEstimate);

        public EntityCommanderAllianceAction(EntityCommanderAllianceActionProvider actionProvider)
        : base(actionProvider)
        {
        }

        /// <summary>
        /// Internal implementation of the action execution for this action. Will query the set of alliances for
        /// this commander as governed by the provided diplomacy filter flags, and apply the given action to each
        /// of these.
        /// </summary>
        protected sealed override ActionResult OnExecute(EntityType principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            var actionProviderBase = (ActionProviderBase)mActionProvider.ActionToExecute;
            return Execute(principal, context, thread, dependencies.EntityProcess, actionProviderBase.Action, mActionProvider.DiplomacyFilter);
        }

        /// <summary>
        /// Executes the action for all commanders for the given set of filters for all entities owned by this entity's commander
        /// </summary>
        /// <param name="commander">The commander with alliances to query</param>
        /// <param name="context">The action process being executed so we can get the execution target to base other targets on</param>
        /// <param name="thread">The action thread for getting the executing commander for targeting</param>
        /// <param name="entityProcess">Entity process to post actions via event queue</param>
        /// <param name="actionToExecute">Action to execute on each entity of the specified commanders that pass the filter set</param>
        /// <param name="diplomacyFlags">Filters to apply for allowed alliances to apply this action to</param>
        public static ActionResult Execute(EntityType commander, ActionContext context, ActionThread thread, EntityProcess<Sim, SimCreationPayload> entityProcess, ActionBase actionToExecute, DiplomacyState diplomacyFlags)
        {
            // Retrieve the friendly commanders who will also receive this affect on their entities. This routine will not return the originating
            // commander or any terminal commanders, so only other commanders outside this filter may receive these buffs. Apply those actions.
            CommanderRelationHelper.GetCommandersWithDiplomacyStateForCommander(commander, sAllianceScratchPad, diplomacyFlags);

            // One enqueue is posted per matching commander. The commander passed in and any
            // terminal commanders are not included.
            foreach (var commanderWithState in sAllianceScratchPad)
            {
                entityProcess.Post(EnqueueActionEvent.GetEvent(actionToExecute, commander, thread.ExecutingCommander, commanderWithState, ActionCollectionCompletionEventType.RemoveComponent, context.Accessory, false, null, null, null));
            }

            // Clearing the list prevents commanders from leaking into the next call.
            sAllianceScratchPad.Clear();
            return ActionResult.Success;
        }
    }
}
