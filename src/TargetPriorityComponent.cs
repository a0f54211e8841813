using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// An entity's attack target priority as it stands now (the blueprint's priority with what
    /// changes it applied).
    /// </summary>
    public sealed class TargetPriorityComponent : PooledComponentBase<Sim, TargetPriorityComponent>
    {
        public struct StateData
        {
            public byte AttackPriority;
        }

        public StateData EffectiveStateData;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            EffectiveStateData = default;
        }
    }
}
