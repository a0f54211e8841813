using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// The position a unit holds while its hold goal runs.
    /// </summary>
    public sealed class HoldGoalComponent : PooledComponentBase<Sim, HoldGoalComponent>
    {
        public Vector3 GoalPosition;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            GoalPosition = Vector3.Zero;
        }
    }
}
