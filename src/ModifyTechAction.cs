/*
 * Posts a tech modification for the principal entity and can reverse it. OnNewState copies the
 * provider's modification into the pooled State. OnExecute records the entity and the entity
 * process in State, then posts a ModifyTechEvent with the provider's tech and that modification.
 * Undo posts the same event with the opposite modification through the stored broadcaster and then
 * clears it.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using EntityType = Carbon.Core.Entities.Entity<Carbon.Simulation.Sim>;

namespace Carbon.Simulation
{
    /// <summary>
    /// Action which alters any linked techs on a spawned input target
    /// </summary>
    public sealed class ModifyTechAction : PrincipalActionBase<ModifyTechAction.State, ModifyTechActionProvider>, IUndoAction
    {
        #region Local containers
        
        /// <summary>
        /// State container for the modify tech action
        /// </summary>
        public class State : ActionStateContainer
        {
            public EntityType             ModifiedEntity;
            public Core.ModificationOperation TechModification;
            public Core.Events.IEventBroadcaster EventBroadcaster;

            /// <inheritdoc cref="ActionStateContainer.GetChecksum()"/>
            public override int GetChecksum()
            {
                // Only the modified entity feeds the checksum; the modification and the
                // broadcaster are left out.
                return ModifiedEntity.GetHashCode();
            }
        }

        #endregion

        #region PrincipalActionBase<State, ModifyTechActionProvider> overrides

        /// <inheritdoc cref="ActionBase.OnNewState(ActionStateContainer)"/>
        protected sealed override void OnNewState(State state)
        {
            state.ModifiedEntity = EntityType.None;
            // The operation is fixed when the state is created, so Undo reverses exactly the
            // operation this state carried.
            state.TechModification       = mActionProvider.ModifyAction;
        }

        /// <inheritdoc cref="ActionBase.OnReleaseStateContainer(ActionStateContainer)"/>
        protected sealed override void OnReleaseStateContainer(State state)
        {
            // Release only drops the broadcaster; the recorded entity stays until OnNewState
            // resets it.
            state.EventBroadcaster = null;
        }

        #endregion

        #region Internal methods

        internal ModifyTechAction(ModifyTechActionProvider actionprovider)
        : base(actionprovider)
        {
        }

        #endregion

        #region ActionBase overrides

        protected override ActionResult OnExecute(State state, EntityType principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // The entity and broadcaster are recorded before posting so that Undo can address the
            // same entity through the same event channel.
            state.ModifiedEntity = principal;
            state.EventBroadcaster         = dependencies.EntityProcess;
            state.EventBroadcaster.Post(ModifyTechEvent<Sim>.GetEvent(principal, mActionProvider.TechToModify, state.TechModification));
            return ActionResult.Success;
        }

        #endregion

        #region IUndoAction Implementation

        /// <inheritdoc cref="IUndoAction.Undo(ActionStateContainer)"/>
        public void Undo(ActionStateContainer state)
        {
            var actualState = state as State;
            // GetOpposite gives the reverse operation, so undo posts the inverse of what OnExecute
            // posted for that entity and tech.
            var evt         = ModifyTechEvent<Sim>.GetEvent(actualState.ModifiedEntity, mActionProvider.TechToModify, actualState.TechModification.GetOpposite());
            
            actualState.EventBroadcaster.Post(evt);
            // The broadcaster is dropped once the reversal has been posted.
            actualState.EventBroadcaster = null;
        }

        #endregion
    }
}
