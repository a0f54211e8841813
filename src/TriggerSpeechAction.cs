/*
 * Makes the principal speak by posting a speech event built from the provider's tags. Posting it
 * and returning Success come from the event action base.
 */
namespace Carbon.Simulation
{
	using Carbon.Core.Entities;
	using Carbon.Simulation.Data;

	public sealed class TriggerSpeechAction : EventActionBase<TriggerSpeechActionEvent, TriggerSpeechActionProvider>
	{
		public TriggerSpeechAction(TriggerSpeechActionProvider actionProvider) : base(actionProvider) { }

		protected override TriggerSpeechActionEvent GetEvent(Entity<Sim> principal, ActionThread thread) =>
			TriggerSpeechActionEvent.GetEvent(principal, mActionProvider.Tags);
	}
}
