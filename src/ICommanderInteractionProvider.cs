/*
 * Answers whether the commander may control a given entity.
 */
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public interface ICommanderInteractionProvider<TEntity> where TEntity : EntityType
    {
        bool CommanderCanControl(Entity<TEntity> target);
    }
}
