/*
 * Fails the action when the context's accessory target is not valid, unless the subclass opted in
 * to invalid targets. Otherwise it passes that target to the subclass's own OnExecute overload.
 */
namespace Carbon.Simulation
{
	using Carbon.Core;
	using Carbon.Core.Entities;

	public abstract class AccessoryActionBase<TActionProvider> : PrincipalActionBase<TActionProvider>
		where TActionProvider : ActionProviderBase
	{
		/// <summary>
		/// Set only by the constructor. When true, the validity check in OnExecute is skipped and
		/// the subclass must handle a target that is not valid.
		/// </summary>
		protected bool mAllowInvalidTarget;

		protected AccessoryActionBase(TActionProvider actionProvider, bool allowInvalidTarget = false)
			: base(actionProvider)
		{
			mAllowInvalidTarget = allowInvalidTarget;
		}

		protected sealed override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			var accessory = context.Accessory;
			if (!mAllowInvalidTarget && !accessory.TargetIsValid)
			{
				return ActionResult.Failure;
			}

			return OnExecute(principal, accessory, ref context, dependencies, thread);
		}

		protected abstract ActionResult OnExecute(Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread);
	}
}
