/*
 * Posts a change to an entity register, and can reverse it later. OnExecute saves the register
 * owner, the registration entity and the event broadcaster in the per-run State, then the static
 * Execute posts a ModifyEntityRegistryEvent. Undo reads that State and posts the opposite
 * modification to the same register, so it depends on OnExecute having run first.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{	
    public sealed class ModifyEntityRegisterAction : EntityAccessoryActionBase<ModifyEntityRegisterAction.State, ModifyEntityRegisterActionProvider>, IUndoAction
    {
	    /// <summary>
	    /// Per-run state that Undo reads; OnNewState resets it and OnReleaseStateContainer drops
	    /// the broadcaster reference.
	    /// </summary>
	    public class State : ActionStateContainer
	    {
		    public Entity<Sim> RegisterOwner;
		    public Entity<Sim> RegistrationEntity;
		    public ModificationOperation RegisterModification;
		    public IEventBroadcaster EventBroadcaster;
		    
		    /// <summary>
		    /// Only the two entity hashes feed the checksum; the modification and broadcaster leave
		    /// it unchanged.
		    /// </summary>
		    public override int GetChecksum()
		    {
			    return Checksum.Combine(RegisterOwner.GetHashCode(), RegistrationEntity.GetHashCode() );
		    }
	    }
		
	    protected sealed override void OnNewState( State state )
	    {
		    state.RegisterOwner = Entity<Sim>.None;
		    state.RegistrationEntity = Entity<Sim>.None;
		    // The operation is copied from the provider when the state is created, so Undo inverts
		    // the operation this state was made with.
		    state.RegisterModification = mActionProvider.RegisterModification;
	    }

	    protected sealed override void OnReleaseStateContainer( State state )
	    {
		    state.EventBroadcaster = null;
	    }
        
        public ModifyEntityRegisterAction( ModifyEntityRegisterActionProvider actionProvider ) : base( actionProvider ) { }

	    protected override ActionResult OnExecute( State state, Entity<Sim> principal, Entity<Sim> accessoryEntity, ref ActionContext context, ActionDependencies dependencies, ActionThread thread )
	    {
		    state.RegisterOwner = principal;
		    state.RegistrationEntity = accessoryEntity;
		    // Kept so Undo can post through the same broadcaster after OnExecute has returned.
		    state.EventBroadcaster = dependencies.EntityProcess;
        
		    return Execute( principal, mActionProvider.Register, accessoryEntity, state.RegisterModification, dependencies.EntityProcess );
	    }
	    
	    public static ActionResult Execute( Entity<Sim> registerOwner, EntityRegistryKeyAttributes register, Entity<Sim> registrationEntity, 
		    ModificationOperation registryModifier, IEventBroadcaster eventBroadcaster )
        {
	        eventBroadcaster.Post( ModifyEntityRegistryEvent.GetEvent( registerOwner, register, registrationEntity, registryModifier ) );
            
	        return ActionResult.Success;
        }

	    public void Undo( ActionStateContainer state )
	    {
		    State actionState = state as State;
		    // GetOpposite turns the recorded operation into its reverse, and the register comes
		    // from the provider again rather than from the state.
		    EventBase undoModifyEntityRegistryEvent = ModifyEntityRegistryEvent.GetEvent( actionState.RegisterOwner, mActionProvider.Register, 
			    actionState.RegistrationEntity, actionState.RegisterModification.GetOpposite() );
		    actionState.EventBroadcaster.Post( undoModifyEntityRegistryEvent );
		    // The reference is dropped once the undo event is posted.
		    actionState.EventBroadcaster = null;
	    }
    }
}
