/*
 * Pooled external event that names the simulation entity a death component was attached to.
 * GetEvent takes an instance from the pool and sets the entity. Clone copies the entity onto a new
 * instance, and release clears it.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Events;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    public sealed class DeathComponentAttachedEvent : ExternalEvent<DeathComponentAttachedEvent>, IComponentAttachedEvent<Sim>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static DeathComponentAttachedEvent()
        {
            // Pool hints: same-thread ownership is asserted, preallocation and cap are medium, and
            // the pool may grow but not shrink.
            DefaultObjectPoolingHint = ObjectPoolingHint.UsePoolingWithSameThreadOwnerAssertion;
            DefaultObjectPreallocationCount = DefaultObjectPreallocationCountHint.Medium;
            DefaultMaximumPoolObjectsHint = MaximumPoolObjectsHint.Medium;
            DefaultEnableObjectPoolAutoSizingHint = EnableObjectPoolAutoSizingHint.AutoScaleUpOnly;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DeathComponentAttachedEvent Clone()
        {
            var newEvent = base.Clone();
            // The property is copied here rather than left to base.Clone. Any property added to
            // the event needs the same line.
            newEvent.AttachedToEntity = AttachedToEntity;
            
            return newEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DeathComponentAttachedEvent GetEvent(Entity<Sim> attachedToEntity)
        {
            var entity = GetPooledObject();
            entity.AttachedToEntity = attachedToEntity;
            
            return entity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Dropping the reference keeps a pooled instance from holding an entity after release.
            AttachedToEntity = null;
        }

        public Entity<Sim> AttachedToEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
    }
}
