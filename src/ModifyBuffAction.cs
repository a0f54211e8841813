using Carbon.Core;
using Carbon.Core.Collections.Extensions;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;
using EntityType = Carbon.Core.Entities.Entity<Carbon.Simulation.Sim>;

namespace Carbon.Simulation
{
    /// <summary>
    /// Action which requests an alteration of buff attributes on a set of buffs
    /// </summary>
    public sealed class ModifyBuffAction : PrincipalActionBase<ModifyBuffAction.State, Data.ModifyBuffActionProvider>, IUndoAction
    {
        #region Local containers

        /// <summary>
        /// State container for the modify buff action
        /// </summary>
        public class State : ActionStateContainer
        {
            public EntityType BuffedEntity;
            public ModificationOperation BuffModification;
            public IEventBroadcaster EventBroadcaster;

            /// <inheritdoc cref="ActionStateContainer.GetChecksum()"/>
            public override int GetChecksum()
            {
                return BuffedEntity.GetHashCode();
            }
        }

        #endregion

        #region PrincipalActionBase<State, ModifyBuffActionProvider> overrides

        /// <inheritdoc cref="ActionBase.OnNewState(ActionStateContainer)"/>
        protected sealed override void OnNewState(State state)
        {
            // The operation is captured per state, so undo can apply its opposite.
            state.BuffModification = mActionProvider.BuffModification;
        }

        /// <inheritdoc cref="ActionBase.OnReleaseStateContainer(ActionStateContainer)"/>
        protected sealed override void OnReleaseStateContainer(State state)
        {
            state.BuffedEntity     = EntityType.None;
            state.EventBroadcaster = null;
        }

        #endregion

        #region Constructors

        public ModifyBuffAction(Data.ModifyBuffActionProvider actionProvider)
        : base(actionProvider)
        {
        }

        #endregion

        #region Action implementation

        /// <inheritdoc cref="ActionBase.OnExecute(EntityType, int, in ActionContext, IEntityActionManager, IAudioManager, ActionThread)"/>
        protected sealed override ActionResult OnExecute(State state, EntityType principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // The entity and broadcaster are stored before execution, so Undo can reverse the
            // change even if the entity no longer exists.
            state.BuffedEntity     = principal;
            state.EventBroadcaster = dependencies.EntityProcess;
            return Execute(principal, mActionProvider.ResolvedBuffs, state.BuffModification, dependencies.EntityProcess);
        }

        public static ActionResult Execute(EntityType entityToBuff, BuffAttributes[] buffsToApply, ModificationOperation buffModification, IEventBroadcaster eventBroadcaster, bool processRequestImmediately = false)
        {
            // If there are no buffs to apply, trigger a failure case
            if (buffsToApply.IsNullOrEmpty())
            {
                return ActionResult.Failure;
            }

            // Confirm this entity still exists and has the required buff component
            if (!entityToBuff.HasComponent<Sim, BuffableComponent<Sim>>(BuffableComponent<Sim>.ComponentID))
            {
                return ActionResult.Failure;
            }

            // An entity immune to abilities takes no buffs from their actions. Its buffed immunity
            // is read, so buffs can grant or remove the immunity.
            ImmunityAttributes immunity = BuffableHelper.GetBuffedElement<ImmunityAttributes, Sim>(entityToBuff);
            if (immunity != null && immunity.IsImmuneToAbilities)
            {
                return ActionResult.Failure;
            }

            // The modify request is posted before the notification, with a count of 1.
            eventBroadcaster.Post(ModifyBuffRequestEvent.GetEvent(entityToBuff, buffsToApply, buffModification, 1, processRequestImmediately));
            eventBroadcaster.Post(NotifyBuffRequestEvent.GetEvent(entityToBuff, buffsToApply, buffModification));
            return ActionResult.Success;
        }

        #endregion

        #region IUndoAction implementation

        /// <inheritdoc cref="IUndoAction.Undo(ActionStateContainer)"/>
        public void Undo(ActionStateContainer state)
        {
            var actualState = state as State;

            // An entity that is no longer valid is skipped. Otherwise the same buffs are reapplied
            // with the opposite operation.
            if (actualState.BuffedEntity.IsValid)
            {
                Execute(actualState.BuffedEntity, mActionProvider.ResolvedBuffs, actualState.BuffModification.GetOpposite(), actualState.EventBroadcaster);
            }
        }

        #endregion
    }
}
