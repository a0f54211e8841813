using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <remarks>
    ///     This is a Carbon <i>external event</i>.
    ///     External event means that the event is visible to other parts of the application
    ///     outside the simulation system.
    ///     The event is constructed inside a <c>IProcessor&lt;Sim, SimCreationPayload&gt;</c>.
    ///     It can not be constructed  by Initializers, or Schedulers.
    ///     The event will be processed after the process frame that creates it.
    /// </remarks>
    public class ProductionFinishedEvent<TEntity> : ExternalEvent<ProductionFinishedEvent<TEntity>>
        where TEntity : EntityType
    {
        /// <summary>
        /// Sets IsStatic once for each closed generic type, before any instance is handed out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static ProductionFinishedEvent() => IsStatic = true;
        /// <summary>
        ///     The 0-based index of the item in <see cref="Tag.Items" /> list. The creator, which is the entity that produces the
        ///     entity, could check whether type of the result is as expect. A blueprint, where the entity creation is usually
        ///     from, describes the entity type with a blueprint ID. This value joins the blueprint.
        /// </summary>
        /// <remarks>
        ///     Similar to <see cref="BlueprintUsedForCreatedEntity" />, this one is a bit redundant
        ///     considering the other two. I am leaving this to be consistent with the event that has
        ///     no pre-computation.
        /// </remarks>
        public int ItemID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mItemID;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => mItemID = value;
        }

        int mItemID;

        /// <summary>
        ///     The blueprint that was used in generating the created entity. This is provided as an extra convenience for anything
        ///     that wants to find out how the entity was constructed.
        /// </summary>
        public EntityBlueprint BlueprintUsedForCreatedEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mBlueprint;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => mBlueprint = value;
        }

        EntityBlueprint mBlueprint;

        /// <summary>
        ///     Entity that produced the entity.
        /// </summary>
        /// <remarks>
        ///     It is possible that this entity is no longer valid upon receiving the event. This could happen because during the
        ///     entity creation simulation produced the entity that will destroy itself right away. As an example, this could respond
        ///     to a player though as an <i>early read back.</i> It could also happen the producer entity was removed due to some
        ///     other circumstances. As a result, it is important to check that the entity is still valid upon receiving the event.
        /// </remarks>
        public Entity<TEntity> Producer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mProducer;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => mProducer = value;
        }

        Entity<TEntity> mProducer;

        /// <summary>
        ///     Production queue from which the entity was scheduled for creation.
        /// </summary>
        public Tag QueueTag
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mQueueTag;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => mQueueTag = value;
        }

        Tag mQueueTag;

        /// <inheritdoc />
        /// <remarks>
        ///     It is important that the data of the cloned event is of no reference dependence to the
        ///     cloned data. As an example, all reference type data should be cloned. This is because
        ///     the internal event would be a struct copy.
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ProductionFinishedEvent<TEntity> Clone()
        {
            // Builds the clone through the factory, so it is a separate pooled instance; the
            // blueprint and tag objects are shared with the original, not copied.
            var returnValue = GetEvent(mItemID, mBlueprint, mProducer, mQueueTag);
            return returnValue;
        }

        /// <summary>
        ///     Factory method for getting actual instances at runtime.
        /// </summary>
        /// <returns>
        ///     The newly created <see cref="ProductionFinishedEvent{TEntity}" />.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ProductionFinishedEvent<TEntity> GetEvent(
            int itemID,
            EntityBlueprint blueprint,
            Entity<TEntity> producer,
            Tag queueTag)
        {
            // Every field is assigned here, so a reused pooled instance carries nothing over from
            // its earlier use.
            var ev = GetEvent();
            ev.ItemID = itemID;
            ev.BlueprintUsedForCreatedEntity = blueprint;
            ev.Producer = producer;
            ev.QueueTag = queueTag;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Resets all fields so a released event does not keep the blueprint, producer or tag
            // alive.
            mItemID = 0;
            mBlueprint = null;
            mProducer = default(Entity<TEntity>);
            mQueueTag = null;
        }
    }
}
