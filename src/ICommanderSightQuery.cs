using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    // Used by DynamicSightGrid to determine what entities are visible to a given commander (and vise versa)
    public interface ICommanderSightQuery<TEntity> where TEntity : EntityType
    {
        /// <summary>
        /// Answers sight queries for one commander inside the circle given by Position and Radius.
        /// </summary>
        Entity<TEntity> Commander { get; }
        /// <summary>
        /// When set, stealthed entities are candidates for being seen.
        /// </summary>
        bool DetectStealth { get; }

        Vector2 Position { get; }
        Real Radius { get; }

        bool CanSee(SightCheckerBase<TEntity> sightChecker, Entity<TEntity> entity);
        /// <summary>
        /// Adds candidate entities from the sight grid to the supplied collection.
        /// </summary>
        void GatherItems(SightSpatialGrid<TEntity> commanderSight, Collection<Entity<TEntity>> items);
    }
}
