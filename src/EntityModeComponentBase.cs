/*
 * Generic pooled base for mode components, holding the current mode and resetting it to
 * NotAssigned whenever the object goes back to the pool.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public abstract class EntityModeComponentBase<TEntity, TComponent> : PooledComponentBase<TEntity, TComponent>
      where TEntity : EntityType where TComponent : EntityModeComponentBase<TEntity, TComponent>, new()
    {
        public EntityMode EntityMode;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            EntityMode = EntityMode.NotAssigned;
        }
    }
}
