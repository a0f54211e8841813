using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using System.Collections.Generic;

namespace Carbon.Simulation
{
    /// <summary>
    /// Per-entity index of tracked entities, grouped by tag and by blueprint.
    /// </summary>
    public sealed class EntityTrackerInfoCollection
    {
        /// <summary>
        /// Expected number of tags, used to pre-size the tag lookup so it does not grow while in
        /// use.
        /// </summary>
        private const int kExpectedTagsCount = 60;
        /// <summary>
        /// Expected number of distinct blueprints per tracker, used to pre-size the blueprint
        /// lookup.
        /// </summary>
        private const int kExpectedBlueprintsCount = 16;

        public readonly BBIHashSet<Entity<Sim>> TrackedEntities;
        public readonly Dictionary<ID<Tag>, Collection<Entity<Sim>>> TagTracker;
        public readonly Dictionary<Suid, Collection<Entity<Sim>>> BlueprintTracker;

        public EntityTrackerInfoCollection()
        {
            TrackedEntities = new BBIHashSet<Entity<Sim>>();
            TagTracker = new Dictionary<ID<Tag>, Collection<Entity<Sim>>>(kExpectedTagsCount);
            BlueprintTracker = new Dictionary<Suid, Collection<Entity<Sim>>>(kExpectedBlueprintsCount);
        }

        /// <summary>
        /// The index of the tracked entities of a tag: the tag's index when the collection tracks it,
        /// else -1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int GetEntityTrackerInfoIndexForType(int tagIndex)
        {
            return TagTracker.ContainsKey(new ID<Tag>(tagIndex)) ? tagIndex : -1;
        }

        /// <summary>
        /// Hands the tracked entities of the index to the action (null when none are tracked).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GetEntityTrackerInfoOfType(int index, System.Action<Collection<Entity<Sim>>> action)
        {
            action(TagTracker.TryGetValue(new ID<Tag>(index), out var entities) ? entities : null);
        }

        /// <summary>
        /// Hands the count of the tracked entities of the index (a value of the kind) to the action
        /// with the state.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GetEntityTrackerInfoOfType<TKey, TValue>(int index, Collection<int> state, System.Action<object, Collection<int>> action)
        {
            object value = TagTracker.TryGetValue(new ID<Tag>(index), out var entities) ? new Carbon.Core.Numerics.Q64.Real(entities.Count) : null;
            action(value, state);
        }

        /// <summary>
        /// The entities every observer of the reporter tracks, together.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static implicit operator EntityTrackerInfoCollection(EntityTrackerReporter reporter)
        {
            if (reporter == null)
            {
                return null;
            }
            var all = new EntityTrackerInfoCollection();
            foreach (EntityTrackerInfoCollection collection in reporter.EntityInfoCollection.Values)
            {
                foreach (KeyValuePair<ID<Tag>, Collection<Entity<Sim>>> tagged in collection.TagTracker)
                {
                    if (!all.TagTracker.TryGetValue(tagged.Key, out var entities))
                    {
                        entities = new Collection<Entity<Sim>>();
                        all.TagTracker.Add(tagged.Key, entities);
                    }
                    entities.AddRangeUnique(tagged.Value);
                }
            }
            return all;
        }
    }
}
