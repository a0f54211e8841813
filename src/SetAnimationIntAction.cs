/*
 * Sets an integer animation parameter on the principal, taking the parameter and value from the
 * action provider.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class SetAnimationIntAction : EventActionBase<SetAnimationIntEvent, SetAnimationIntActionProvider>
    {
	    public SetAnimationIntAction( SetAnimationIntActionProvider actionProvider ) : base( actionProvider ) { }
	 
	    /// <summary>
	    /// The base class calls this to obtain the event; the thread is not used.
	    /// </summary>
	    protected override SetAnimationIntEvent GetEvent( Entity<Sim> principal, ActionThread thread )
	    {
		    return SetAnimationIntEvent.GetEvent( principal, mActionProvider.Parameter, mActionProvider.Value );
	    }
    }
}
