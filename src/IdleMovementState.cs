using Q64 = Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Log;
using Carbon.Core.Numerics;
using Carbon.Simulation.Components;

namespace Carbon.Simulation
{
  public sealed class IdleMovementState : SingletonMovementStateBase<IdleMovementState>
  {
    // Need a sane stopping state, whether the 'Entity' controlling us
    // goes away or not (for example, need a starting state and a stopping state to always be defined)

    [MethodImpl(MethodImplOptions.NoInlining)]
    public sealed override void Enter(Entity<Sim> moverEntity, MovementStatePayload payload)
    {
      Q64.Vector3 velocity = Q64.Vector3.Zero;

      // Velocity and direction are zeroed once on entry. TickState and Exit leave them alone, so
      // the mover stays still until another state writes them.
      payload.MovementSM.Velocity = velocity;
      payload.MovementSM.MoveDirection.DirectionVector3 = Q64.Vector3.Zero;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Exit(Entity<Sim> moverEntity, MovementStatePayload payload)
    { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void TickState(Entity<Sim> moverEntity, MovementStatePayload payload)
    { }
  }
}
