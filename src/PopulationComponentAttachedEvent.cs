/*
 * A pooled synchronous event that reports the entity a component was attached to, exposed through
 * IComponentAttachedEvent. GetEvent reserves an instance from the pool and sets AttachedToEntity.
 * OnEventReleased nulls that property, so a pooled instance does not hold on to the entity after
 * use.
 */
#region ========================================================================================================================================================================================

using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

#endregion ========================================================================================================================================================================================

namespace Carbon.Simulation
{
    public sealed class PopulationComponentAttachedEvent : SynchronousEvent<PopulationComponentAttachedEvent>, IComponentAttachedEvent<Sim>
    {
        public Entity<Sim> AttachedToEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PopulationComponentAttachedEvent GetEvent(Entity<Sim> entity)
        {
            // The instance may be one released earlier, which is why AttachedToEntity is assigned
            // on every call.
            var e = BasePoolManager<PopulationComponentAttachedEvent>.Pool.Reserve();
            e.AttachedToEntity = entity;
            return e;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            AttachedToEntity = null;
        }
    }
}
