/*
 * A pooled event that carries the entity whose construction has begun; GetEvent fills a reserved
 * instance, and the entity is cleared again when the event is released.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
  /// <summary>
  /// An event to signal that an entity has begun construction
  /// </summary>
  public sealed partial class ConstructionStartedEvent : ExternalEvent<ConstructionStartedEvent>
  {
    private Entity<Sim> mEntityInConstruction;

    public Entity<Sim> EntityInConstruction { [MethodImpl(MethodImplOptions.NoInlining)] get { return mEntityInConstruction; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mEntityInConstruction = value; } }

    #region Reservation API

    /// <summary>
    /// Runs once before the type is first used and passes 128 to InitializePool for this event
    /// type.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static ConstructionStartedEvent()
      => InitializePool(128);

    /// <summary>
    /// Reserves a separate pooled instance with the same entity rather than sharing this one.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override ConstructionStartedEvent Clone()
      => GetEvent(EntityInConstruction);

    #endregion Reservation API

    #region Public API

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ConstructionStartedEvent GetEvent(Entity<Sim> entity)
    {
      ConstructionStartedEvent @event = Reserve();

      @event.EntityInConstruction = entity;

      return @event;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnEventReleased()
    {
      // Clears the entity so a reused instance holds no reference to the previous one.
      EntityInConstruction = default;
    }

    #endregion Public API
  }
}
