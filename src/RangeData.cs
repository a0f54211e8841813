/*
 * Pooled component holding a target with the minimum and maximum range it is checked against, plus
 * an InRange flag.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Components;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    public class RangeData : PooledComponentBase<Sim, RangeData>
    {
        public Real MinRange;
        public Real MaxRange;
        public bool InRange;
        public Target<Sim> Target;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Resetting to None and zero ranges means a reused component starts with no target.
            Target = Target<Sim>.None;
            MinRange = 0;
            MaxRange = 0;
            InRange = false;

            base.OnPoolObjectReleased();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Set(RangeData data, Real minRange, Real maxRange, Target<Sim> target)
        {
            data.MinRange = minRange;
            data.MaxRange = maxRange;
            data.Target = target;
        }
    }
}
