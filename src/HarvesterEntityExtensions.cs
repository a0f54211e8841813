using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// A harvester's state machine, reached from the harvester entity.
    /// </summary>
    public static class HarvesterEntityExtensions
    {
        /// <summary>
        /// Moves the harvester to the new state as the harvest processor does: nothing to do when it
        /// is in a state of that type already; otherwise the new state's Enter may refuse (false),
        /// and the old state exits once the new one has entered.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryTransitionState(this Entity<Sim> harvester, HarvestStateBase newState, HarvestStatePayload payload)
        {
            return HarvestProcessor.TransitionState(harvester.As<HarvesterSimComponent>(), newState, payload);
        }
    }
}
