/*
 * Pooled component that tracks recent damage sources, the push direction worked out from them and
 * the time of the last hit. Release empties the sources and zeroes the direction.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    [Carbon.Core.Entities.EntityComponent]
    public sealed class RepulsorComponent : PooledComponentBase<Sim, RepulsorComponent>
    {
        /// <summary>
        /// Initial size of the sources list, passed to the Collection constructor.
        /// </summary>
        const int kExpectedRepulsorSources = 4;

        public readonly Collection<RepulsorSource> Sources;
        public Vector2 Direction;
        public Real LastDamageTime;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RepulsorComponent()
        {
            Sources = new Collection<RepulsorSource>(kExpectedRepulsorSources);
        }

        #region // Pool Interface //

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            Sources.Clear();
            Direction = Vector2.Zero;
            LastDamageTime = Real.OneThousand; // to prevent immediate reuse
        }

        #endregion // Pool Interface //
    }
}
