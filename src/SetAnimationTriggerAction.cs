/*
 * Fires an animation trigger on the principal, using the trigger named by the action provider.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public sealed class SetAnimationTriggerAction : EventActionBase<SetAnimationTriggerEvent, SetAnimationTriggerActionProvider>
	{
		public SetAnimationTriggerAction( SetAnimationTriggerActionProvider actionProvider ) : base( actionProvider ) { }
		
		/// <summary>
		/// The base class calls this to obtain the event; the thread is not used.
		/// </summary>
		protected override SetAnimationTriggerEvent GetEvent( Entity<Sim> principal, ActionThread thread )
		{
			return SetAnimationTriggerEvent.GetEvent( principal, mActionProvider.Trigger );
		}
	}
}
