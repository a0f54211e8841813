/*
 * Pooled component with two movement settings; OnPoolObjectReleased puts them back to false and
 * zero, so a reused instance does not start with the previous owner's values.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public class Mover3DComponent : PooledComponentBase<Sim, Mover3DComponent>
    {
        public bool IgnoreTerrain;
        public Real GroundClearance;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            IgnoreTerrain = false;
            GroundClearance = Real.Zero;
        }
    }
}
