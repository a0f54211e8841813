/*
 * Pooled component on an attached entity that records its parent, its offset from that parent and
 * its detach option. The Reserve overload takes an instance from the pool and fills all three in
 * one call.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    [Carbon.Core.Entities.EntityComponent(GenerateBackingClass = false)]
    public sealed class AttachmentComponent : PooledComponentBase<Sim, AttachmentComponent>
    {
        public Vector3 Offset;
        public Entity<Sim> AttachedTo;
        public DetachOption DetachOption;

        #region // Pool Interface //

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AttachmentComponent Reserve(Entity<Sim> attachedTo, Vector3 offset, DetachOption detachOption)
        {
            var attachmentComponent = Reserve();
            attachmentComponent.AttachedTo = attachedTo;
            attachmentComponent.Offset = offset;
            attachmentComponent.DetachOption = detachOption;

            return attachmentComponent;
        }

        /// <summary>
        /// Release resets the parent and offset but not DetachOption; both the Reserve overload and
        /// AttachmentHelpers.Attach assign it on every use.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            AttachedTo = Entity<Sim>.Empty;
            Offset = Vector3.Zero;
        }

        #endregion // Pool Interface //
    }
}
