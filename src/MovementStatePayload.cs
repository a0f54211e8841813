using System.Runtime.CompilerServices;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
  public struct MovementStatePayload
  {
    /// <summary>
    /// Copies of this payload share the same component, so writes through MovementSM reach it.
    /// </summary>
    public readonly MovementStateComponent MovementSM;
    public readonly IEventBroadcaster EventBroadcaster;
    /// <summary>
    /// The time of this tick that the state may still move for; zero outside the tick (on
    /// transitions).
    /// </summary>
    public readonly Real RemainingTime;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public MovementStatePayload(MovementStateComponent movementSM, IEventBroadcaster eventBroadcaster)
      : this(movementSM, eventBroadcaster, Real.Zero)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public MovementStatePayload(MovementStateComponent movementSM, IEventBroadcaster eventBroadcaster, Real remainingTime)
    {
      MovementSM = movementSM;
      EventBroadcaster = eventBroadcaster;
      RemainingTime = remainingTime;
    }
  }
}
