using Carbon.Core.Collections;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// What a harvester asks its resource node for.
    /// </summary>
    public enum QueryType
    {
        /// <summary>The drop-off nearest the node.</summary>
        ClosestDropOff,
        /// <summary>Where the harvesters working the node gather.</summary>
        ClosestSwarmTarget
    }

    /// <summary>
    /// A resource node answers a harvester's query with the targets that fit it, nearest first.
    /// </summary>
    public interface IResourceTargeter<TEntity> where TEntity : EntityType
    {
        Collection<Target<TEntity>> GetTargets(QueryType queryType, Entity<TEntity> harvester, Entity<TEntity> resourceNode);
    }
}
