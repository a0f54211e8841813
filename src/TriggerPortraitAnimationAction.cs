/*
 * Triggers a portrait animation for the principal, using the trigger type set on the action
 * provider.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public sealed class TriggerPortraitAnimationAction : EventActionBase<TriggerPortraitAnimationEvent, TriggerPortraitAnimationActionProvider>
	{
		public TriggerPortraitAnimationAction( TriggerPortraitAnimationActionProvider actionProvider ) : base( actionProvider ) { }
		
		/// <summary>
		/// The base class calls this to obtain the event; the thread is not used.
		/// </summary>
		protected override TriggerPortraitAnimationEvent GetEvent( Entity<Sim> principal, ActionThread thread )
		{
			return TriggerPortraitAnimationEvent.GetEvent( principal, mActionProvider.TriggerType );
		}
	}
}
