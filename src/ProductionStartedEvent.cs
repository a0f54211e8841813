/*
 * A pooled event recording that a producer began an item: its blueprint, item ID, slot index,
 * producer, total duration and queue tag. GetEvent fills a reserved instance, Clone copies all six
 * values into another, and OnEventReleased resets them. Production is looked up from the producer,
 * queue tag and item ID each time it is read, and only when the producer is an Entity<Sim>; any
 * other producer gives null.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
  /// <summary>
  /// An event to signal that an entity has begun production
  /// </summary>
  /// <typeparam name="TEntity">Entity type of the producer</typeparam>
  public sealed partial class ProductionStartedEvent<TEntity> : ExternalEvent<ProductionStartedEvent<TEntity>> where TEntity : EntityType
  {
    /// <summary>
    /// The setters below are private, so these fields are only written by GetEvent and
    /// OnEventReleased.
    /// </summary>
    private EntityBlueprint mBlueprint;
    private int mItemID;
    private int mSlotIndex;
    private Entity<TEntity> mProducer;
    private Real mTotalDuration;
    private Tag mQueueTag;

    public EntityBlueprint Blueprint { [MethodImpl(MethodImplOptions.NoInlining)] get { return mBlueprint; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mBlueprint = value; } }
    public int ItemID { [MethodImpl(MethodImplOptions.NoInlining)] get { return mItemID; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mItemID = value; } }
    public int SlotIndex { [MethodImpl(MethodImplOptions.NoInlining)] get { return mSlotIndex; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mSlotIndex = value; } }
    public Entity<TEntity> Producer { [MethodImpl(MethodImplOptions.NoInlining)] get { return mProducer; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mProducer = value; } }
    public Real TotalDuration { [MethodImpl(MethodImplOptions.NoInlining)] get { return mTotalDuration; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mTotalDuration = value; } }
    public Tag QueueTag { [MethodImpl(MethodImplOptions.NoInlining)] get { return mQueueTag; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mQueueTag = value; } }

    /// <summary>
    /// The started item taken as a tech, as its producer's queue keeps it; null for an item that
    /// produces no tech.
    /// </summary>
    public TechProduction Production { [MethodImpl(MethodImplOptions.NoInlining)] get { return mProducer is Entity<Sim> producer ? TechProduction.Find(producer, mQueueTag, mItemID) : null; } }

    /// <summary>
    /// The same production, as the producer's own queue holds it.
    /// </summary>
    public TechProduction LocalProduction { [MethodImpl(MethodImplOptions.NoInlining)] get { return Production; } }

    #region Reservation API

    /// <summary>
    /// A static constructor runs once per closed generic type, so InitializePool(128) is called
    /// separately for each TEntity this event is used with.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static ProductionStartedEvent()
      => InitializePool(128);

    /// <summary>
    /// Reserves a separate pooled instance filled with the same six values, so the copy does not
    /// share this one.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override ProductionStartedEvent<TEntity> Clone()
      => GetEvent(Blueprint, ItemID, SlotIndex, Producer, TotalDuration, QueueTag);

    #endregion Reservation API

    #region Public API

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ProductionStartedEvent<TEntity> GetEvent(EntityBlueprint blueprint, int itemID, int slotIndex, Entity<TEntity> producer, Real totalDuration, Tag queueTag)
    {
      // Reserve may hand back a recycled instance; every field is assigned below, so nothing from
      // its last use carries over.
      ProductionStartedEvent<TEntity> @event = Reserve();

      @event.Blueprint = blueprint;
      @event.ItemID = itemID;
      @event.SlotIndex = slotIndex;
      @event.Producer = producer;
      @event.TotalDuration = totalDuration;
      @event.QueueTag = queueTag;

      return @event;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnEventReleased()
    {
      // Resetting all six fields drops the blueprint and producer held by a pooled instance until
      // it is reserved again.
      Blueprint = default;
      ItemID = default;
      SlotIndex = default;
      Producer = default;
      TotalDuration = default;
      QueueTag = default;
    }

    #endregion Public API
  }
}
