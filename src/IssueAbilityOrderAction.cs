/*
 * Makes the principal queue an ability order. Execute finds the principal's ability matching the
 * configured attributes. It then either queues the order with no targets, or gathers targets into
 * a shared static list and queues only when exactly the required number was found. The list is
 * cleared after each targeted use, so its contents are valid only within one call.
 */
namespace Carbon.Simulation
{
	using Carbon.Core;
	using Carbon.Core.Collections;
	using Carbon.Core.Entities;
	using Carbon.Core.Events;
	using Carbon.Simulation.Data;

	public sealed class IssueAbilityOrderAction : PrincipalActionBase<IssueAbilityOrderActionProvider>
	{
		/// <summary>
		/// Shared by every instance. 160 is only the initial capacity.
		/// </summary>
		private static readonly Collection<Target<Sim>> sTargetScratchpad = new Collection<Target<Sim>>(160);

		public IssueAbilityOrderAction(IssueAbilityOrderActionProvider actionProvider) : base(actionProvider)
		{ }

		protected override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			var issueToEntity = principal;
			var issuingCommander = thread.ExecutingCommander;
			var abilityAttributes = mActionProvider.Ability;
			var targetFinderAttributes = mActionProvider.TargetFinderAttributes;
			var orderOption = mActionProvider.EnqueueOption;
			var eventBroadcaster = dependencies.EntityProcess;

			return Execute(issueToEntity, issuingCommander, abilityAttributes, targetFinderAttributes, orderOption, eventBroadcaster);
		}

		public static ActionResult Execute(	Entity<Sim> issueToEntity,
											Entity<Sim> issuingCommander,
											AbilityAttributes abilityAttributes,
											TargetFinderAttributesBase targetFinderAttributes,
											OrderQueueOption orderQueueOption,
											IEventBroadcaster eventBroadcaster)
		{
			var abilityComponent = issueToEntity.GetAbilityMatchingAttributes(abilityAttributes);

			if (abilityComponent is null)
			{
				return ActionResult.Failure;
			}
			
			if(abilityAttributes.TargetInput == AbilityTargetInput.NoTarget)
			{
				// Passes the scratchpad as it is, relying on the previous call's Clear having
				// emptied it.
				eventBroadcaster.Post(EnqueueAbilityOrderEvent.GetEvent(issuingCommander, abilityAttributes, issueToEntity, sTargetScratchpad, orderQueueOption, null));
				return ActionResult.Success;
			}

			TargetFinderHelper.FindTargetsForAbility(issueToEntity, targetFinderAttributes, abilityAttributes.TargetInputCount, sTargetScratchpad);

			// Example: an ability needing 2 targets with only 1 found posts nothing, yet the
			// action still returns Success.
			if (sTargetScratchpad.Count == abilityAttributes.TargetInputCount)
			{
				eventBroadcaster.Post(EnqueueAbilityOrderEvent.GetEvent(issuingCommander, abilityAttributes, issueToEntity, sTargetScratchpad, orderQueueOption, null));
			}
			sTargetScratchpad.Clear();

			return ActionResult.Success;
		}
	}
}
