/*
 * Pooled external event reporting that the entity on top of an anchor entity changed. It carries
 * the anchor, the new entity on top and the one it replaced. GetEvent fills all three from the
 * pool, Clone copies all three to a new instance, and release clears them.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    /// <summary>
    /// An event triggered introducing an anchored entity over an anchor entity, changing the entity on top of the anchor entity
    /// </summary>
    public sealed class SyncAnchorGridComponentEvent : ExternalEvent<SyncAnchorGridComponentEvent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static SyncAnchorGridComponentEvent()
        {
            // Pool hints for a frequent event: same-thread ownership is asserted, preallocation
            // and cap are high-frequency, and the pool grows but does not shrink.
            DefaultObjectPoolingHint = ObjectPoolingHint.UsePoolingWithSameThreadOwnerAssertion;
            DefaultObjectPreallocationCount = DefaultObjectPreallocationCountHint.HighFrequency;
            DefaultMaximumPoolObjectsHint = MaximumPoolObjectsHint.HighFrequency;
            DefaultEnableObjectPoolAutoSizingHint = EnableObjectPoolAutoSizingHint.AutoScaleUpOnly;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override SyncAnchorGridComponentEvent Clone()
        {
            var e = base.Clone();
            e.AnchorEntity = this.AnchorEntity;
            e.EntityOnTop = this.EntityOnTop;
            // Clone must copy every property. One added to the event and left out here would not
            // reach the copy.
            e.PreviousEntityOnTop = this.PreviousEntityOnTop;

            return e;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SyncAnchorGridComponentEvent GetEvent(Entity<Sim> anchorEntity, Entity<Sim> entityOnTop, Entity<Sim> previousEntityOnTop)
        {
            var e = GetPooledObject();
            e.AnchorEntity = anchorEntity;
            e.EntityOnTop = entityOnTop;
            e.PreviousEntityOnTop = previousEntityOnTop;

            return e;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            AnchorEntity = null;
            EntityOnTop = null;
            // All three references are cleared so a pooled instance keeps no entity alive.
            PreviousEntityOnTop = null;
        }

        public Entity<Sim> AnchorEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public Entity<Sim> EntityOnTop { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// The entity that was on top before this change, carried alongside the new one.
        /// </summary>
        public Entity<Sim> PreviousEntityOnTop { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
    }
}
