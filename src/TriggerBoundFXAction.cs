/*
 * Spawns a bound effect on the principal, using the action provider's one-shot effect reference.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public class TriggerBoundFXAction : EventActionBase<TriggerBoundFXEvent, TriggerBoundFXActionProvider>
    {
		private readonly BoundFXAttribute mBoundFXToSpawn;
		
	    public TriggerBoundFXAction( TriggerBoundFXActionProvider actionProvider ) : base( actionProvider ) { }

	    /// <summary>
	    /// The base class calls this to obtain the event; the thread is not used.
	    /// </summary>
	    protected override TriggerBoundFXEvent GetEvent( Entity<Sim> principal, ActionThread thread )
	    {
		    return TriggerBoundFXEvent.GetEvent( principal, mActionProvider.OneShotFXRef );
	    }
    }
}
