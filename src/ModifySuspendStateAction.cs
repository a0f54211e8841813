/*
 * Changes whether an entity is suspended, and can reverse that change. OnExecute records the
 * principal and broadcaster in State and posts a ModifyEntitySuspensionStateEvent with the
 * provider's suspension change. Undo posts the opposite change for the recorded entity through the
 * stored broadcaster.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class ModifySuspendStateAction : PrincipalActionBase<ModifySuspendStateAction.State, ModifySuspendStateActionProvider>, IUndoAction
    {
	    public class State : ActionStateContainer
	    {
		    public Entity<Sim> ModifiedEntity;
		    public SuspensionStateChange AppliedSuspensionState;
		    public IEventBroadcaster EventBroadcaster;
		    
		    public override int GetChecksum()
		    {
			    // The checksum combines the entity hash with the suspension change's integer
			    // value.
			    return Checksum.Combine(ModifiedEntity.GetHashCode(), (int)AppliedSuspensionState);
		    }
	    }
	    
	    protected override void OnNewState( State state )
	    {
		    state.ModifiedEntity = Entity<Sim>.None;
		    // The change to apply is fixed from the provider when the state is created, and both
		    // OnExecute and Undo read it from here.
		    state.AppliedSuspensionState = mActionProvider.NewSuspensionState;
	    }
		
	    protected sealed override void OnReleaseStateContainer( State state )
	    {
		    state.EventBroadcaster = null;
	    }
	 
	    public ModifySuspendStateAction( ModifySuspendStateActionProvider actionProvider ) : base( actionProvider ) { }

	    protected override ActionResult OnExecute( State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread )
	    {
		    state.ModifiedEntity = principal;
		    // Stored so Undo can post through the same broadcaster later.
		    state.EventBroadcaster = dependencies.EntityProcess;
		    state.EventBroadcaster.Post( ModifyEntitySuspensionStateEvent.GetEvent( principal, state.AppliedSuspensionState ) );

		    return ActionResult.Success;
	    }

	    public void Undo( ActionStateContainer state )
	    {
		    State actionState = state as State;
		    SuspensionStateChange suspensionStateChangeToApply;
		    // Suspend maps to Unsuspend and Unsuspend maps to Suspend; any other value also falls
		    // back to Unsuspend.
		    switch ( actionState.AppliedSuspensionState )
		    {
			    case SuspensionStateChange.Suspend:
				    suspensionStateChangeToApply = SuspensionStateChange.Unsuspend;
				    break;
			    case SuspensionStateChange.Unsuspend:
				    suspensionStateChangeToApply = SuspensionStateChange.Suspend;
				    break;
			    default:
				    suspensionStateChangeToApply = SuspensionStateChange.Unsuspend;
				    break;
		    }
		    
		    EventBase undoModifyEntitySuspensionStateEvent = ModifyEntitySuspensionStateEvent.GetEvent( actionState.ModifiedEntity, suspensionStateChangeToApply );
		    actionState.EventBroadcaster.Post( undoModifyEntitySuspensionStateEvent );
		    // The broadcaster reference is dropped after the undo event is posted.
		    actionState.EventBroadcaster = null;
	    }
    }
}
