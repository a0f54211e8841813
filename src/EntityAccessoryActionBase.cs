/*
 * Narrows an accessory target to a concrete entity before handing it to subclasses. The sealed
 * accessory OnExecute takes the target's entity, or None when the target does not use an entity,
 * and maps it to the provider's relative entity. It then checks the provider's optional
 * requirement on that entity and applies the invalid-entity check before calling the entity
 * overload.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Services;

namespace Carbon.Simulation
{
    public abstract class EntityAccessoryActionBase<TState, TActionProvider> : AccessoryActionBase<TState, TActionProvider>
        where TState : ActionStateContainer, new()
        where TActionProvider : EntityAccessoryActionProviderBase
    {
        #region Properties
        protected abstract ActionResult OnExecute(TState state, Entity<Sim> principal, Entity<Sim> accessoryEntity, ref ActionContext context, ActionDependencies dependencies, ActionThread thread);
        #endregion

        #region Constructor
        protected EntityAccessoryActionBase(TActionProvider actionProvider, bool allowInvalidTarget = false)
            : base(actionProvider, allowInvalidTarget) { }
        #endregion

        #region Execution

        protected sealed override ActionResult OnExecute(TState state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext actionContext, ActionDependencies dependencies, ActionThread thread)
        {
            //Gets the accessory entity, then resolves its relative entity
            Entity<Sim> accessoryEntity = accessory.UseTargetEntity ? accessory.TargetEntity : Entity<Sim>.None;
            // The boolean result is ignored; whatever the helper writes to accessoryEntity is then
            // checked for validity below when invalid targets are not allowed.
            EntityRelationHelper<Sim>.TryFindRelativeEntity(accessoryEntity, mActionProvider.AccessoryRelativeEntity, out accessoryEntity);

            //Check the accessory entity for the requirement
            RequirementBase requirement = mActionProvider.AccessoryRequirement;
            if (requirement != null)
            {
                RequirementContext<Sim> requirementContext = new RequirementContext<Sim>(accessoryEntity);
                if (RequirementHelper<Sim>.CheckRequirements(dependencies.RequirementValidator, requirementContext, requirement, true, true) == false)
                {
                    // A failed requirement returns the provider-configured result rather than
                    // Failure, and it is evaluated before the validity check, so it also runs
                    // against a None entity.
                    return mActionProvider.ActionStateOnFailedValidation;
                }
            }

            //Do the execution
            if (mAllowInvalidTarget == false && accessoryEntity.IsValid == false)
            {
                return ActionResult.Failure;
            }

            return OnExecute(state, principal, accessoryEntity, ref actionContext, dependencies, thread);
        }
        #endregion
    }
}
