using System.Runtime.CompilerServices;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
  public struct MovementStatePayload
  {
    /// <summary>
    /// Copies of this payload share the same component, so writes through MovementSM reach it.
    /// </summary>
    public readonly MovementStateComponent MovementSM;
    public readonly IEventBroadcaster EventBroadcaster;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public MovementStatePayload(MovementStateComponent movementSM, IEventBroadcaster eventBroadcaster)
    {
      MovementSM = movementSM;
      EventBroadcaster = eventBroadcaster;
    }
  }
}
