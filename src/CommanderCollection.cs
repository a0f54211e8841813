using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// The commanders of a game as the entity database resolves them: each found by the name of
    /// the blueprint it was made from.
    /// </summary>
    public sealed class CommanderCollection<TEntity, TCommander> where TEntity : EntityType
    {
        private readonly EntityManager<TEntity> mEntityManager;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private CommanderCollection(EntityManager<TEntity> entityManager)
        {
            mEntityManager = entityManager;
        }

        /// <summary>
        /// The commander made from the blueprint of the name (none: the empty handle).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Entity<TEntity> GetDefault(string blueprintName)
        {
            foreach (Entity<TEntity> commander in mEntityManager.Query().HasAll<Commander<TEntity>>())
            {
                if (commander.DebugLabel == blueprintName)
                {
                    return commander;
                }
            }
            return default;
        }

        /// <summary>
        /// The id under which the entity database keeps the collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityDatabaseID<TEntity, CommanderCollection<TEntity, TCommander>> GetComponentID<TOwner>() where TOwner : EntityType
        {
            return new EntityDatabaseID<TEntity, CommanderCollection<TEntity, TCommander>>(entityManager => new CommanderCollection<TEntity, TCommander>(entityManager));
        }
    }

    /// <summary>
    /// A commander that plays a slot by itself (no shared command).
    /// </summary>
    public sealed class SimpleCommander<TEntity> where TEntity : EntityType
    {
    }
}
