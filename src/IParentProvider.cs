/*
 * A creation payload's settable parent entity, required of IEntityMaker payloads.
 */
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public interface IParentProvider<TEntity> where TEntity : EntityType
    {
        Entity<TEntity> ParentEntity { get; set; }
    }
}
