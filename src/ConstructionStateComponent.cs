using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// The step a constructor's request at the head of its construction queue waits in (its costs
    /// gathering until its commander's store holds them); a constructor without one starts its
    /// next request from its requirements.
    /// </summary>
    public class ConstructionStateComponent : PooledComponentBase<Sim, ConstructionStateComponent>
    {
        public ConstructionState State;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            State = ConstructionState.Requirements;
        }
    }
}
