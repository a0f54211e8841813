using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    ///     Alter the <see cref="StatusEffectController{TSim}" /> component on an entity.
    /// </summary>
    public sealed class ModifyStatusEffectAction : PrincipalActionBase<ModifyStatusEffectAction.State, ModifyStatusEffectActionProvider>, IUndoAction
    {
        /// <inheritdoc />
        protected sealed override void OnNewState(State state)
        {
            // The operation is read from the provider when the state is created, so Undo reverses
            // exactly what was applied.
            state.ModifiedEntity = Entity<Sim>.None;
            state.StatusEffectModification = mActionProvider.StatusEffectOperation;
            state.SourceCommander = Entity<Sim>.None;
        }
        
        /// <inheritdoc />
        protected sealed override void OnReleaseStateContainer(State state)
        {
            // Dropping the broadcaster makes a later Undo on a reused state do nothing.
            state.EventBroadcaster = null;
        }
        
        /// <summary>
        ///     Creates a new <see cref="ModifyStatusEffectAction" /> with the provided definition.
        /// </summary>
        /// <param name="actionProvider"></param>
        public ModifyStatusEffectAction(ModifyStatusEffectActionProvider actionProvider) : base(actionProvider)
        {
        }

        /// <inheritdoc />
        protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            state.ModifiedEntity = principal;
            // The broadcaster also serves as a marker that Execute ran; Undo does nothing while it
            // is null.
            state.EventBroadcaster = dependencies.EntityProcess;
            state.SourceCommander = thread.ExecutingCommander;

            // The source commander is stored so the undo event goes out under the same commander.
            state.EventBroadcaster.Post(ModifyEntityStatusEffectEvent<Sim>.GetEvent(principal, mActionProvider.StatusEffectToApply, state.StatusEffectModification));

            return ActionResult.Success;
        }

        #region Implementation of IUndoAction

        /// <inheritdoc />
        public void Undo(ActionStateContainer state)
        {
            var s = state as State;
            // Skips undo if the action never ran or was already undone.
            if (s.EventBroadcaster == null) return;

            // Posts the opposite operation on the same entity and effect to reverse the change.
            EventBase ev = ModifyEntityStatusEffectEvent<Sim>.GetEvent(s.ModifiedEntity, mActionProvider.StatusEffectToApply, ModificationOperationHelper.GetOpposite(s.StatusEffectModification));
            s.EventBroadcaster.Post(ev);

            // Cleared so a second Undo cannot reverse the change twice.
            s.EventBroadcaster = null;
        }

        #endregion

        /// <summary>
        /// The state container for <see cref="ModifyStatusEffectActionProvider"/>
        /// </summary>
        public class State : ActionStateContainer
        {
            /// <summary>
            /// The entity to modify.
            /// </summary>
            public Entity<Sim>          ModifiedEntity;
            /// <summary>
            /// The status effect modification.
            /// </summary>
            public ModificationOperation StatusEffectModification;
            /// <summary>
            /// The event broadcaster to execute the event.
            /// </summary>
            public IEventBroadcaster    EventBroadcaster;
            /// <summary>
            /// The commander to execute the modification as.
            /// </summary>
            public Entity<Sim>          SourceCommander;

            #region Overrides of ActionStateContainer

            /// <inheritdoc />
            public sealed override int GetChecksum()
            {
                // Only the target entity feeds the checksum; the operation comes from the provider
                // and the broadcaster is not game state.
                return ModifiedEntity.GetHashCode();
            }

            #endregion
        }
    }
}
