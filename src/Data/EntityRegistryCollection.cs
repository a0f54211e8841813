/*
 * Indexes entity registries by their Key reference, so a blueprint's registries can be looked up
 * by the registry key they name.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
    public class EntityRegistryCollection : KeyedCollection<EntityRegistryKeyAttributes, EntityRegistryAttributes>
    {
        private const int kDefaultCapacity = 2;

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override EntityRegistryKeyAttributes GetKeyForItem(EntityRegistryAttributes item)
        {
            // The stored Reference is returned where an EntityRegistryKeyAttributes is expected,
            // so it converts to the key object here.
            return item.Key;
        }
    }
}
