/*
 * Turns an accessory target into an entity. It takes the target's entity when the target carries
 * one and may redirect it through the provider's relation setting. It then checks the provider's
 * requirement against that entity, and passes only a valid entity to the subclass.
 */
namespace Carbon.Simulation
{
	using Carbon.Core;
	using Carbon.Core.Entities;

	public abstract class EntityAccessoryActionBase<TActionProvider> : AccessoryActionBase<TActionProvider> where TActionProvider : EntityAccessoryActionProviderBase
	{
		protected EntityAccessoryActionBase(TActionProvider actionProvider, bool allowInvalidTarget = false)
			: base(actionProvider, allowInvalidTarget) { }

		protected sealed override ActionResult OnExecute(Entity<Sim> principal, Target<Sim> accessory, ref ActionContext actionContext, ActionDependencies dependencies, ActionThread thread)
		{
			var accessoryEntity = accessory.UseTargetEntity ? accessory.TargetEntity : Entity<Sim>.None;
			// The bool result is discarded. The validity test below is the only check on what the
			// out parameter holds.
			EntityRelationHelper<Sim>.TryFindRelativeEntity(accessoryEntity, mActionProvider.AccessoryRelativeEntity, out accessoryEntity);

			RequirementBase requirement = mActionProvider.AccessoryRequirement;

			if (requirement != null)
			{
				var requirementContext = new RequirementContext<Sim>(accessoryEntity);
				if (!RequirementHelper<Sim>.CheckRequirements(dependencies.RequirementValidator, requirementContext, requirement))
				{
					// What a failed requirement returns is set per provider rather than always
					// being Failure.
					return mActionProvider.ActionStateOnFailedValidation;
				}
			}

			if (accessoryEntity.IsValid ==  false)
			{
				return ActionResult.Failure;
			}

			return OnExecute(principal, accessoryEntity, ref actionContext, dependencies, thread);
		}

		protected abstract ActionResult OnExecute(Entity<Sim> principal, Entity<Sim> accessoryEntity, ref ActionContext context, ActionDependencies dependencies, ActionThread thread);
	}
}
