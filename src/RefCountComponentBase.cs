/*
 * A base for pooled components that count how many holders use them. Reserve hands out a component
 * whose count is already 1, which stands for the caller that reserved it. Releasing the component
 * sets the count back to 0, so a reused object starts from zero.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public abstract class RefCountComponentBase<TEntity, TComponent> : PooledComponentBase<TEntity, TComponent>
        where TEntity : EntityType
        where TComponent : RefCountComponentBase<TEntity, TComponent>, new()
    {
        public int RefCount;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TComponent Reserve()
        {
            TComponent component = PooledComponentBase<TEntity, TComponent>.Reserve();

            component.RefCount = 1;

            return component;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            RefCount = 0;

            base.OnPoolObjectReleased();
        }
    }
}
