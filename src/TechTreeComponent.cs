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

        /// <summary>
        /// The counts of the techs available to the owner, as the requirement checks last cached
        /// them; stale once the tree changes.
        /// </summary>
        public Dictionary<TechAttributes, int> CachedAvailableTechs;
        public bool AvailableTechsStale;

        /// <summary>
        /// The entities that realize the owner: an entity-level unlock on this tree reaches their
        /// trees too.
        /// </summary>
        public readonly Collection<Entity<TEntity>> RealizationEntities = new Collection<Entity<TEntity>>();

        public TechTreeComponent()
        {
            TechStateToTechDictionary = new Dictionary<TechState, SortedCollection<TechAttributes, int>>();
            foreach (TechState techEnum in EnumWrapperExt.techState)
            {
                TechStateToTechDictionary.Add(techEnum, new SortedCollection<TechAttributes, int>(kTechDictionaryInitialSize, null));
            }
        }

        /// <summary>
        /// The state the tech is in on this tree; null when the tree does not hold it.
        /// </summary>
        public TechState? GetTechState(TechAttributes techAttributes)
        {
            foreach (TechState techEnum in EnumWrapperExt.techState)
            {
                if (TechStateToTechDictionary[techEnum].ContainsKey(techAttributes))
                {
                    return techEnum;
                }
            }
            return null;
        }

        /// <summary>
        /// The tree holds the tech in the state (and in no other), one more instance of it when it
        /// already held it there.
        /// </summary>
        public void RegisterTech(TechAttributes techAttributes, TechState techState)
        {
            TechState? previous = GetTechState(techAttributes);
            int count = 0;
            if (previous == techState)
            {
                count = TechStateToTechDictionary[techState].GetValue(techAttributes);
            }
            if (previous != null)
            {
                TechStateToTechDictionary[previous.Value].Remove(techAttributes);
            }
            TechStateToTechDictionary[techState].Add(techAttributes, count + 1);
            AvailableTechsStale = true;
        }

        /// <summary>
        /// The tree holds the tech no more; the state it was in, or null when it held none.
        /// </summary>
        public TechState? UnregisterTech(TechAttributes techAttributes)
        {
            TechState? previous = GetTechState(techAttributes);
            if (previous != null)
            {
                TechStateToTechDictionary[previous.Value].Remove(techAttributes);
                AvailableTechsStale = true;
            }
            return previous;
        }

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

            CachedAvailableTechs = null;
            AvailableTechsStale = false;
            RealizationEntities.Clear();
        }
    }
}
