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
    }
}
