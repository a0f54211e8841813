/*
 * Asks a registry owner for a registered entity by posting a request event that carries a static
 * callback. The returned entity is then written into the action context as the new principal or
 * accessory. The callback stores its argument in the static field sReturnedEntity. Execute reads
 * and resets that field right after Post returns, so a result counts only if the callback has
 * already run by then. If it has not, the action fails.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    ///     An action that retrieves an entity from a specific registry.
    /// </summary>
    public sealed class RequestRegisteredEntityAction : PrincipalActionBase<RequestRegisteredEntityActionProvider>
    {
        /// <summary>
        ///     Creates a new <see cref="RequestRegisteredEntityAction" /> with the provided Action definition.
        /// </summary>
        /// <param name="actionProvider"></param>
        public RequestRegisteredEntityAction(RequestRegisteredEntityActionProvider actionProvider) : base(actionProvider)
        {
        }

        /// <summary>
        /// Static and shared by every instance; it stays None between calls so that the guard in
        /// Execute passes.
        /// </summary>
        private static Entity<Sim>          sReturnedEntity     = Entity<Sim>.None;

        #region Overrides of ActionBase

        /// <inheritdoc />
        protected sealed override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // The principal serves as the registry owner; the register key, request mode and
            // context mode come from the provider.
            return Execute(principal, mActionProvider.Register, mActionProvider.RequestMode, mActionProvider.ContextMode, ref context, dependencies.EntityProcess);
        }

        #endregion

        /// <summary>
        /// The actual implementation
        /// </summary>
        public static ActionResult Execute(Entity<Sim> registryOwner, EntityRegistryKeyAttributes register, RequestRegisteredMode requestMode, 
                                            ContextEditMode contextMode, ref ActionContext context, IEventBroadcaster eventBroadcaster)
        {
            // A value left in the field means an earlier result was never consumed, so this call
            // fails instead of mixing the two.
            if (sReturnedEntity != Entity<Sim>.None)
            {
                return ActionResult.Failure;
            }

            // OnRequest is passed as a static method group, so whoever handles the event writes
            // straight into sReturnedEntity.
            eventBroadcaster.Post(RequestRegisteredEntityEvent.GetEvent(registryOwner, register, requestMode, OnRequest));

            Entity<Sim> registryEntity = sReturnedEntity;
            // The field is reset before any check, so the next call always starts from None.
            sReturnedEntity = Entity<Sim>.None;

            // Fails when the callback never ran or returned None.
            if (registryEntity == Entity<Sim>.None)
            {
                return ActionResult.Failure;
            }

            // Any other context mode leaves the context unchanged but still succeeds.
            switch (contextMode)
            {
                case ContextEditMode.SetResultToPrincipal:
                {
                    context.Principal = registryEntity;
                    break;
                }
                case ContextEditMode.SetResultToAccessory:
                {
                    // The accessory is a target, so the entity is wrapped as an entity-based
                    // target.
                    context.Accessory = Target<Sim>.Create(registryEntity);
                    break;
                }
            }

            return ActionResult.Success;
        }

        private static void OnRequest(Entity<Sim> requestedEntity)
        {
            // Only stores the entity; Execute decides what to do with it.
            sReturnedEntity = requestedEntity;
        }
    }
}
