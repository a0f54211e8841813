using System;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using Carbon.Core.Serialization;
using Carbon.Scripting.Lua;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Event raised to a commander entity to unlock the abilities
    /// associated with the entity blueprints.
    /// </summary>
    public sealed class UnlockTechForEntityBlueprintsEvent : SynchronousEvent<UnlockTechForEntityBlueprintsEvent>
    {
        private Entity<Sim> commander;
        private Collection<EntityBlueprint> blueprints;
        /// <summary>
        /// Entity referencing the commander entity.
        /// </summary>
        public Entity<Sim> Commander
        {
            get { return commander; }
            private set { commander = value; }
        }

        /// <summary>
        /// The blueprints to investigate for a tech tree.
        /// </summary>
        public Collection<EntityBlueprint> Blueprints
        {
            get { return blueprints; }
            private set { blueprints = value; }
        }

        /// <summary>
        /// Get a pooled event for unlocking the associated entity's abilities, using
        /// the provided blueprint table.
        /// </summary>
        /// <param name="commander">Commander entity.</param>
        /// <param name="blueprintTable">Table of blueprints to scan for tech trees.</param>
        /// <returns>An pooled unlock tech event.</returns>
        public static UnlockTechForEntityBlueprintsEvent GetEvent(
            Entity<Sim> commander,
            LuaTable blueprintTable)
        {
            UnlockTechForEntityBlueprintsEvent result = GetPooledInstance();
            result.Commander = commander;

            // Lua tables are 1-based, so the loop runs from 1 to Length inclusive; a table of
            // length 3 reads indices 1, 2 and 3.
            int count = blueprintTable.Length;
            // A fresh collection is allocated per event because release clears and drops it;
            // capacity is the table length even when some entries get skipped.
            result.blueprints = new Collection<EntityBlueprint>(count);
            for (int i = 1; i <= count; ++i)
            {
                EntityBlueprint blueprint = blueprintTable[i];
                // Default blueprints are skipped, so the collection can end up shorter than the
                // table, or empty.
                if (!blueprint.Equals(default(EntityBlueprint)))
                {
                    result.blueprints.Add(blueprint);
                }
            }

            return result;
        }

        /// <summary>
        /// Get a pooled event for unlocking the associated entity's abilities, using
        /// the provided blueprint collection.
        /// </summary>
        /// <param name="commander">Commander entity.</param>
        /// <param name="blueprints">Array of blueprints to scan for tech trees.</param>
        /// <returns>An pooled unlock tech event.</returns>
        public static UnlockTechForEntityBlueprintsEvent GetEvent(
            Entity<Sim> commander,
            Collection<EntityBlueprint> blueprints)
        {
            UnlockTechForEntityBlueprintsEvent result = GetPooledInstance();
            result.Commander = commander;
            // A null argument becomes an empty collection so the Clear on release always has
            // something to call on. A passed collection is stored as is, not copied, and release
            // clears it.
            result.blueprints = blueprints ?? new Collection<EntityBlueprint>();
            return result;
        }

        /// <inheritdoc />
        protected sealed override void OnEventReleased()
        {
            // Clear runs before the field is dropped, which empties the caller's collection as
            // well when one was passed in.
            commander = default;
            blueprints.Clear();
            blueprints = default;
            base.OnEventReleased();
        }
    }
}
