using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using System.Collections.Generic;

namespace Carbon.Simulation
{
    /// <summary>
    /// Keeps one tracker collection for each observing entity.
    /// </summary>
    public sealed class EntityTrackerReporter : ReporterWithAttributes<EntityTrackerReporter, EntityTrackerAttributes>
    {
        /// <summary>
        /// Capacity hint for the number of commander entities tracked at once.
        /// </summary>
        private const int kMaxCommanders = 8;

        public readonly Dictionary<Entity<Sim>, EntityTrackerInfoCollection> EntityInfoCollection;

        public EntityTrackerReporter()
        {
            EntityInfoCollection = new Dictionary<Entity<Sim>, EntityTrackerInfoCollection>(kMaxCommanders);
        }
    }
}
