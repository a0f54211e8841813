/*
 * Triggers an audio event on the principal, using the audio event set on the action provider.
 */
using Carbon.Audio;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class TriggerAudioAction : EventActionBase<TriggerAudioActionEvent, TriggerAudioActionProvider>
    {
	    public TriggerAudioAction( TriggerAudioActionProvider actionProvider ) : base( actionProvider ) { }
	 
	    protected override TriggerAudioActionEvent GetEvent( Entity<Sim> principal, ActionThread thread )
	    {
		    // The provider's AudioEvent value is cast to a Wwise short ID before the event is
		    // built.
		    return TriggerAudioActionEvent.GetEvent( principal, (WwiseShortID)mActionProvider.AudioEvent );
	    }
    }
}
