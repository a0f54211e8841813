/*
 * Picks one action at random from the provider's list and enqueues it on the principal through an
 * EnqueueActionEvent rather than running it directly.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Action to execute a random sub-action.
	/// </summary>
	public sealed class RandomAction : PrincipalActionBase<RandomActionProvider>
	{

		public RandomAction(RandomActionProvider actionProvider) : base(actionProvider)
		{
		}

		protected override sealed ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			return Execute(mActionProvider.RandomActions, principal, thread.ExecutingCommander, context, dependencies);
		}

		/// <summary>
		/// Execute the logic for this action
		/// Can also be used by other processes
		/// </summary>
		public static ActionResult Execute(Reference<ActionProviderBase>[] randomActions, Entity<Sim> principal, Entity<Sim> executingCommander, ActionContext context, ActionDependencies dependencies)
		{
			// An empty list is not an error: nothing is posted and the action still succeeds.
			if (randomActions.Length == 0)
			{
				return ActionResult.Success;
			}
			int randomIndex = dependencies.RandomGenerator.Next(randomActions.Length);
			// The chosen action keeps the executing commander, the context's accessory and, on the
			// next line, the efficiency scalar. The static Execute lets other processes reuse this
			// selection.
			var enqueueEvent = EnqueueActionEvent.GetEvent(((ActionProviderBase)randomActions[randomIndex]).Action, principal, executingCommander, principal, ActionCollectionCompletionEventType.RemoveComponent, context.Accessory);
			enqueueEvent.SetEfficiencyScalar(context.EfficiencyScalar);
			dependencies.EntityProcess.Post(enqueueEvent);

			// Success reports that the action was enqueued, not the outcome of the chosen action.
			return ActionResult.Success;
		}
	} // RandomAction
} // Carbon.Simulation
