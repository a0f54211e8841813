/*
 * Shows or hides a submesh on the principal, using the action provider's Submesh and MeshShown
 * values.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class ToggleNamedMeshAction : EventActionBase<ToggleNamedMeshActionEvent, ToggleNamedMeshActionProvider>
    {
	    public ToggleNamedMeshAction( ToggleNamedMeshActionProvider provider ) : base( provider ) { }
	 
	    /// <summary>
	    /// The base class calls this to obtain the event; the thread is not used.
	    /// </summary>
	    protected override ToggleNamedMeshActionEvent GetEvent( Entity<Sim> principal, ActionThread thread )
	    {
		    return ToggleNamedMeshActionEvent.GetEvent( principal, mActionProvider.Submesh, mActionProvider.MeshShown );
	    }
    }
}
