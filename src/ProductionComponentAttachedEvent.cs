/*
 * A pooled external event naming the entity a component was attached to. Clone builds a separate
 * pooled instance through GetEvent with the same entity. OnEventReleased clears nothing, so a
 * reused instance keeps its old entity until GetEvent overwrites it.
 */
#region ========================================================================================================================================================================================

using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

#endregion ========================================================================================================================================================================================

namespace Carbon.Simulation
{
    public sealed class ProductionComponentAttachedEvent : ExternalEvent<ProductionComponentAttachedEvent>, IComponentAttachedEvent<Sim>
    {
        public Entity<Sim> AttachedToEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// The copy is its own reservation, so pool reuse of the original does not change it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ProductionComponentAttachedEvent Clone()
        {
            return GetEvent(AttachedToEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ProductionComponentAttachedEvent GetEvent(Entity<Sim> attachedToEntity)
        {
            // The pool may return an instance that still holds a previous entity, so the
            // assignment here is what makes the value current.
            var e = BasePoolManager<ProductionComponentAttachedEvent>.Pool.Reserve();
            e.AttachedToEntity = attachedToEntity;
            return e;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
        }
    }
}
