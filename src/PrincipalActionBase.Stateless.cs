/*
 * Resolves the entity an action works on. It takes the principal from the context and fails if it
 * is invalid. It then redirects it through the provider's relation setting and fails if that
 * lookup does not succeed, before calling the subclass's principal-based OnExecute.
 */
namespace Carbon.Simulation
{
	using Carbon.Core;
	using Carbon.Core.Entities;
	using Carbon.Simulation.Data;

	public abstract class PrincipalActionBase<TActionProvider> : ActionBase<TActionProvider>
		where TActionProvider : ActionProviderBase
	{
		/// <summary>
		/// Exposes the typed provider through the untyped base property.
		/// </summary>
		public override ActionProviderBase ActionProvider => mActionProvider;

		protected PrincipalActionBase(TActionProvider actionProvider) : base(actionProvider) { }

		protected override ActionResult OnExecute(ActionStateContainer stateContainer, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			var principal = context.Principal;
			if (!principal.IsValid)
			{
				return ActionResult.Failure;
			}

			if (!EntityRelationHelper<Sim>.TryFindRelativeEntity(principal, mActionProvider.PrincipalRelativeEntity, out principal))
			{
				return ActionResult.Failure;
			}
			return OnExecute(principal, ref context, dependencies, thread);
		}

		protected abstract ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread);
	}
}
