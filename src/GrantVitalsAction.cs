/*
 * Registers the provider's inventory on the principal by posting an add request, and undoes that
 * with a matching remove request. Execute records the entity and broadcaster in the pooled state
 * for Undo to reuse, so Undo needs a state that has been executed and not yet released.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class GrantVitalsAction : PrincipalActionBase<GrantVitalsAction.State, GrantVitalsActionProvider>, IUndoAction
    {
        protected sealed override void OnNewState(State state)
        {

        }
        protected sealed override void OnReleaseStateContainer(State state)
        {
            state.ModifiedEntity = Entity<Sim>.None;
            state.EventBroadcaster = null;
        }

        public GrantVitalsAction(GrantVitalsActionProvider actionProvider)
            : base(actionProvider) { }

        protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            state.ModifiedEntity = principal;
            state.EventBroadcaster = dependencies.EntityProcess;

            if (mActionProvider.IsOverrideByArmor)
            {
                ArmorComponent armorComponent = principal.GetComponent<ArmorComponent>();
                if (armorComponent != null)
                {
                    // When the armor override is on and the principal has armor, both the starting
                    // amount and the maximum become its armor amount; for example, armor 50 grants
                    // 50 of 50.
                    mActionProvider.InventoryToGrant.StartingAmount = armorComponent.Attributes.ArmorAmount;
                    mActionProvider.InventoryToGrant.Maximum = armorComponent.Attributes.ArmorAmount;
                }
            }

            dependencies.EntityProcess.Post(InventoryRegistrationRequestEvent.GetEvent(
                state.ModifiedEntity,
                mActionProvider.InventoryToGrant,
                Carbon.Core.ModificationOperation.Add));

            return ActionResult.Success;
        }

        public void Undo(ActionStateContainer state)
        {
            State grantVitalsState = (State)state;
            // Undo posts the provider's current InventoryToGrant with Remove, reading it at undo
            // time rather than from anything stored in the state.
            grantVitalsState.EventBroadcaster.Post(InventoryRegistrationRequestEvent.GetEvent(
                grantVitalsState.ModifiedEntity,
                mActionProvider.InventoryToGrant,
                Carbon.Core.ModificationOperation.Remove));
        }

        public class State : ActionStateContainer
        {
            public Entity<Sim> ModifiedEntity;
            public IEventBroadcaster EventBroadcaster;

            public override int GetChecksum()
            {
                // Only the modified entity feeds the checksum.
                return ModifiedEntity.GetHashCode();
            }
        }
    }
}
