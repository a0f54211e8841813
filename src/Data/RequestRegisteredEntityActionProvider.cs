/*
 * Configures an action that looks up an entity through a registry key. RequestMode sets how the
 * registration supplies the entity. ContextMode sets how the found entity is applied to the
 * action's context. Only the registry key reference is marked as required. CreateAction passes
 * this provider to a RequestRegisteredEntityAction, which performs the lookup using these
 * settings.
 */
using Carbon.Attributes;
using Carbon.Core;
using System;
using Carbon.Simulation.Data.Journal;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class RequestRegisteredEntityActionProvider : ActionProviderBase
    {
        private RequestRegisteredMode _requestMode;
        private ContextEditMode _contextMode;
        private Reference<EntityRegistryKeyAttributes> _registryKeyRef;

        [PropertyMetadata(true, "Request Mode", "Action Settings", "How the registration provides an entity to target.")]
        public RequestRegisteredMode RequestMode
        {
            get => _requestMode;
            set => _requestMode = value;
        }

        [PropertyMetadata(true, "Context Mode", "Action Settings", "How the acquired entity gets used in the context of an action.")]
        public ContextEditMode ContextMode
        {
            get => _contextMode;
            set => _contextMode = value;
        }

        [RequiredReference]
        [PropertyMetadata(true, "Register", "Action Settings", "The register key to search for an entity.")]
        public Reference<EntityRegistryKeyAttributes> Register
        {
            get => _registryKeyRef;
            set => _registryKeyRef = value;
        }

        /// <summary>
        /// Each call returns a new action tied to this provider instance.
        /// </summary>
        protected override ActionBase CreateAction()
        {
            return new RequestRegisteredEntityAction(this);
        }

        /// <summary>
        /// The empty constructor only chains to the base, so the fields start at their defaults: a
        /// default enum value for both modes and a default registry reference.
        /// </summary>
        public RequestRegisteredEntityActionProvider()
            : base()
        {

        }
    }
}
