/*
 * A pooled component holding one 2D destination position, which is reset to zero on release.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;

namespace Carbon.Simulation {
    public class TeleportDestination : PooledComponentBase<Sim, TeleportDestination> {
        public Vector2 DestinationPosition;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased() {
            DestinationPosition = Vector2.Zero;
        }
    }
}
