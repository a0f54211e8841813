/*
 * Pooled component holding one entity's commander relations. Releasing it to the pool clears those
 * relations but leaves the static AllCommanders list untouched.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Collections;

namespace Carbon.Simulation
{
    public sealed class CommanderRelationComponent<TEntity> : PooledComponentBase<TEntity, CommanderRelationComponent<TEntity>> where TEntity : EntityType
    {
        private const int kAllCommandersCapacity = 10;
        /// <summary>
        /// A static field in a generic class, so each TEntity has its own list shared by all of its
        /// components; 10 is only the starting capacity.
        /// </summary>
        public static readonly Collection<Entity<TEntity>> AllCommanders = new Collection<Entity<TEntity>>(kAllCommandersCapacity);

        public readonly CommanderRelationCollection<TEntity> CommanderRelations = new CommanderRelationCollection<TEntity>();

        protected override void OnPoolObjectReleased()
        {
            CommanderRelations.Clear();
        }
    }
}
