using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using System.Collections.Generic;
using Carbon.Extensions;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Per-entity tech lists, one sorted collection for each TechState value.
    /// </summary>
    public sealed class TechTreeComponent<TEntity> : PooledComponentBase<TEntity, TechTreeComponent<TEntity>> where TEntity : EntityType
    {
        private const int kTechDictionaryInitialSize = 50;

        public readonly Dictionary<TechState, SortedCollection<TechAttributes, int>> TechStateToTechDictionary;

        public static TechTreeComponent<TEntity> GetOrAddTechTreeComponent(Entity<TEntity> entity)
        {
            return entity.GetOrAdd<TechTreeComponent<TEntity>>();
        }

        protected override void OnPoolObjectReleased()
        {
            // Every TechState value must have an entry in the dictionary, or release throws on the
            // lookup.
            foreach (TechState techEnum in EnumWrapperExt.techState)
            {
                SortedCollection<TechAttributes, int> sortedCollection = TechStateToTechDictionary[techEnum];

                sortedCollection.Clear();
            }

            TechStateToTechDictionary.Clear();
        }
    }
}
