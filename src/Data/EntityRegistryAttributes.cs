/*
 * Describes one entity registry: the key that names it, whether the same entity may be registered
 * more than once, a requirement an entity must pass to be registered, a capacity, and actions run
 * when an entity is added or removed. Every accessor passes values straight through to its backing
 * field without checks or side effects. Instances are held in an EntityRegistryCollection, which
 * indexes them by Key.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    public sealed class EntityRegistryAttributes
    {
        /// <summary>
        /// Returned by EntityRegistryCollection.GetKeyForItem, so this reference decides which
        /// entry the registry occupies in its owning collection; the property is marked
        /// RequiredReference.
        /// </summary>
        private Reference<EntityRegistryKeyAttributes> __key;

        /// <summary>
        /// Starts true, so a newly created registry is configured for unique registrations unless
        /// this is turned off.
        /// </summary>
        private bool __uniqueRegistrationsOnly = true;

        private Reference<RequirementBase> __requirement;

        /// <summary>
        /// Starts at zero, and the setter stores any int unchanged: assigning -1 keeps -1, so the
        /// zero minimum exists only as ValueRange metadata and is not applied here.
        /// </summary>
        private int __capacity;

        private Reference<ActionProviderBase> __onEntityRegistered;

        private Reference<ActionProviderBase> __onEntityDeregistered;

        /// <summary>
        /// Name for the registry.
        /// Registry store entities based on kinds of registries that are defined.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Key", "Registry Configuration", "The key used to identify the registry.")]
        public Reference<EntityRegistryKeyAttributes> Key
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __key;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __key = value;
        }

        [PropertyMetadata(true, "Unique Registrations Only", "Registry Configuration", "If the registry only allows unique entities, or can store multiple instances of the same entity.")]
        public bool UniqueRegistrationsOnly
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __uniqueRegistrationsOnly;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __uniqueRegistrationsOnly = value;
        }

        /// <summary>
        /// Gets or sets a requirement that entities must pass to be considered for a specific registry.
        /// </summary>
        [PropertyMetadata(true, "Requirement", "Registry Configuration", "An entity must pass these requirements in order to be registered to this registry.")]
        public Reference<RequirementBase> Requirement
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __requirement;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __requirement = value;
        }

        [PropertyMetadata(true, "Capacity", "Registry Configuration", "The number of entities this registry can contain.")]
        [ValueRange(MinValue = 0)]
        public int Capacity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __capacity;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __capacity = value;
        }

        [PropertyMetadata(true, "On Entity Registered", "Registry Configuration", "An action that runs on any registered entity when they are first added to the registry.")]
        public Reference<ActionProviderBase> OnEntityRegistered
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __onEntityRegistered;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __onEntityRegistered = value;
        }

        [PropertyMetadata(true, "On Entity Deregistered", "Registry Configuration", "An action that runs on any registered entity when it is removed from the entity registration.")]
        public Reference<ActionProviderBase> OnEntityDeregistered
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __onEntityDeregistered;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __onEntityDeregistered = value;
        }
    }
}
