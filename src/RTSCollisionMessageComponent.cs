/*
 * A pooled component holding a list of RTSCollisionData. Each instance creates its list once, with
 * an initial capacity of 16, and empties it on release, so a reused instance starts with no
 * collisions while keeping the same list.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics;
using Carbon.Core.Systems;

namespace Carbon.Simulation
{
    public sealed class RTSCollisionMessageComponent : PooledComponentBase<Sim, RTSCollisionMessageComponent>
    {
        private const int kMaxCollisionMessages = 16;
        public readonly Collection<RTSCollisionData> Collisions;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTSCollisionMessageComponent()
        {
            Collisions = new Collection<RTSCollisionData>(kMaxCollisionMessages);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            Collisions.Clear();
        }
    }
}
