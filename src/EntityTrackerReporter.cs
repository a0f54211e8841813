using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Keeps one tracker collection for each observing entity.
    /// </summary>
    public sealed class EntityTrackerReporter : ReporterWithAttributes<EntityTrackerReporter, EntityTrackerAttributes>
    {
        /// <summary>
        /// The tracker hears that the commander gave a task out (it keeps no record of tasks).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TrackTaskAssigned(TaskBase task, Entity<Sim> commander)
        {
        }

        /// <summary>
        /// Capacity hint for the number of commander entities tracked at once.
        /// </summary>
        private const int kMaxCommanders = 8;

        public readonly Dictionary<Entity<Sim>, EntityTrackerInfoCollection> EntityInfoCollection;

        public EntityTrackerReporter()
        {
            EntityInfoCollection = new Dictionary<Entity<Sim>, EntityTrackerInfoCollection>(kMaxCommanders);
        }

        /// <summary>
        /// The index of the tracked entities of a tag over every observer, and those entities.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetEntityTrackerInfoIndexForType(int tagIndex)
        {
            return ((EntityTrackerInfoCollection)this).GetEntityTrackerInfoIndexForType(tagIndex);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetEntityTrackerInfoOfType(int index, System.Action<Collection<Entity<Sim>>> action)
        {
            ((EntityTrackerInfoCollection)this).GetEntityTrackerInfoOfType(index, action);
        }
    }
}
