/*
 * Attaches an EntityRegistryCollection to an entity blueprint as an attribute element, exposing it
 * through one pass-through property.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Stores EntityRegistryCollection for this entity.
    /// </summary>
    [AttributeType]
    public sealed class EntityRegistryCollectionAttributes : EntityBlueprintElement
    {
        /// <summary>
        /// Has no initializer and the constructor is empty, so EntityRegistries stays null until
        /// something assigns a collection.
        /// </summary>
        private EntityRegistryCollection __entityRegistries;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityRegistryCollectionAttributes()
        {
        }

        [PropertyMetadata(true, "Entity Registries", "Registry Configuration", "The types of entity registries this entity owns.")]
        public EntityRegistryCollection EntityRegistries
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __entityRegistries;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __entityRegistries = value;
        }
    }
}
