/*
 * Stops a bound effect on the principal, using the provider's one-shot effect reference.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public class StopBoundFXAction : EventActionBase<StopBoundFXEvent, StopBoundFXActionProvider>
    {
	    public StopBoundFXAction( StopBoundFXActionProvider actionProvider ) : base( actionProvider ) { }

	    /// <summary>
	    /// The base class calls this to obtain the event; the thread is not used.
	    /// </summary>
	    protected override StopBoundFXEvent GetEvent( Entity<Sim> principal, ActionThread thread )
	    {
		    return StopBoundFXEvent.GetEvent( principal, mActionProvider.OneShotFXRef );
	    }
    }
}
