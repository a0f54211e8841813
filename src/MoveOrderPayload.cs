/*
 * A pooled component that carries one move order: the target location, the order type and an
 * optional callback for when the order ends. The static Reserve overload takes an instance from
 * the pool and fills all three fields. Release resets them to a zero location, BasicMove and no
 * callback, so a reused payload carries nothing from its previous order.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public sealed class MoveOrderPayload : PooledComponentBase< Sim, MoveOrderPayload >
    {
        public Vector2 MovementOrderLocation = Vector2.Zero;

        public MoveOrderType MovementOrderType = MoveOrderType.BasicMove;

        public Action< Entity< Sim >, GoalResult > OnExitingCallback = null;

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public static MoveOrderPayload Reserve( Vector2 targetLocation, MoveOrderType movementType, Action< Entity< Sim >, GoalResult > onExitingCallback )
        {
            // The parameterless pooled Reserve supplies the instance; the three fields are then
            // overwritten.
            var payload = Reserve();

            payload.MovementOrderLocation = targetLocation;
            payload.MovementOrderType = movementType;
            payload.OnExitingCallback = onExitingCallback;

            return payload;
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        protected override void OnPoolObjectReleased()
        {
            this.MovementOrderLocation = Vector2.Zero;
            this.MovementOrderType = MoveOrderType.BasicMove;
            this.OnExitingCallback = null;
        }
    }
}
