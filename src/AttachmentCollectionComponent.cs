/*
 * Pooled component holding the list of entities attached to an entity. The list is created once
 * per pooled instance with room for 50 and emptied on release, so a reused component starts with
 * no attachments.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    [Carbon.Core.Entities.EntityComponent(GenerateBackingClass = false)]
    public sealed class AttachmentCollectionComponent<TEntity> : PooledComponentBase<TEntity, AttachmentCollectionComponent<TEntity>>
        where TEntity : EntityType
    {
        /// <summary>
        /// Initial size for the list, passed to the Collection constructor.
        /// </summary>
        const int kExpectedAttachments = 50;
        public readonly Collection<Entity<TEntity>> Attachments;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AttachmentCollectionComponent()
        {
            Attachments = new Collection<Entity<TEntity>>(kExpectedAttachments);
        }

        #region // Object Interface //

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Only the contents are cleared; the readonly collection object stays with the
            // instance across reuses.
            Attachments.Clear();
        }

        #endregion // Object Interface //
    }
}
