/*
 * Creates a trigger volume on the principal by posting an add event whose enter and exit delegates
 * are built from the provider's trigger volume data, and undoes it by posting a remove event.
 * Execute stores the owner, trigger name and event broadcaster in the pooled state, and Undo reads
 * them back. Undo therefore needs a state that has been executed and not yet released.
 */
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Delegates;

namespace Carbon.Simulation
{
    public class AddTriggerVolumeAction : PrincipalActionBase<AddTriggerVolumeAction.State, Data.AddTriggerVolumeActionProvider>, IUndoAction
    {
        protected sealed override void OnNewState(State state)
        {
        }

        protected sealed override void OnReleaseStateContainer(State state)
        {
            // Only the broadcaster reference is dropped when the state goes back to the pool;
            // owner and name stay until the next execute overwrites them.
            state.EventBroadcaster = null;
        }

        public AddTriggerVolumeAction(Data.AddTriggerVolumeActionProvider actionProvider)
            : base(actionProvider) { }

        protected override ActionResult OnExecute(State state, Core.Entities.Entity<Sim> principal,
            ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            state.OwnerEntity = principal;
            state.TriggerName = mActionProvider.TriggerVolume.Name;
            state.EventBroadcaster = dependencies.EntityProcess;

            DelegatePoolService delegateService = dependencies.DelegateService;
            // Enter and exit each get their own pooled delegate instance, initialized with the
            // principal and the resolved handler; the ?. yields null when no handler is configured
            // for that side.
            IParameterizedActionDelegate<Core.Entities.Entity<Sim>> permEnterActionDelegate = delegateService.GetDelegate<Simulation.Delegates.TriggerVolumeEntitiesModifiedRequirementDelegate>().Initialize(principal, mActionProvider.TriggerVolume.OnTriggerVolumeEntered?.Resolved, dependencies.EntityProcess);
            IParameterizedActionDelegate<Core.Entities.Entity<Sim>> permExitActionDelegate = delegateService.GetDelegate<Simulation.Delegates.TriggerVolumeEntitiesModifiedRequirementDelegate>().Initialize(principal, mActionProvider.TriggerVolume.OnTriggerVolumeExited?.Resolved, dependencies.EntityProcess);

            // The action reports Success as soon as the event is posted, without waiting for the
            // volume to be created.
            dependencies.EntityProcess.Post(AddTriggerVolumeEvent.GetEvent(principal, mActionProvider.TriggerVolume.Name,
                mActionProvider.TriggerVolume.Radius, mActionProvider.TriggerVolume.HeightConstraints, null, permEnterActionDelegate, permExitActionDelegate,
                mActionProvider.TriggerVolume.TriggerOnce));

            return ActionResult.Success;
        }

        void IUndoAction.Undo(ActionStateContainer state)
        {
            State removeTriggerVolumeState = state as State;
            removeTriggerVolumeState.EventBroadcaster.Post(RemoveTriggerVolumeEvent.GetEvent(removeTriggerVolumeState.OwnerEntity, removeTriggerVolumeState.TriggerName));
        }

        public class State : ActionStateContainer
        {
            public Core.Entities.Entity<Sim> OwnerEntity;
            public string TriggerName;
            public IEventBroadcaster EventBroadcaster;

            public override int GetChecksum()
            {
                return Core.Checksum.Combine(OwnerEntity.GetHashCode(), TriggerName.GetHashCode());
            }
        }
    }
}
