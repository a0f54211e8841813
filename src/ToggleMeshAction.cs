/*
 * Shows or hides a submesh on the principal, as set by the action provider.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class ToggleMeshAction : EventActionBase<ToggleMeshActionEvent, ToggleMeshActionProvider>
    {
	    public ToggleMeshAction( ToggleMeshActionProvider actionProvider ) : base( actionProvider ) { }
	 
	    /// <summary>
	    /// The base class calls this to obtain the event; the thread is not used.
	    /// </summary>
	    protected override ToggleMeshActionEvent GetEvent( Entity<Sim> principal, ActionThread thread )
	    {
		    return ToggleMeshActionEvent.GetEvent( principal, mActionProvider.Submesh, mActionProvider.MeshShown );
	    }
    }
}
