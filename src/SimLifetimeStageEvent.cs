/*
 * Builds an event reporting a move from one SimLifetimeStage value to another, with GetEvent
 * filling both stages on a Reserve instance.
 */
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class SimLifetimeStageEvent : ExternalEvent<SimLifetimeStageEvent>
    {
        public SimLifetimeStage PreviousStage { get; private set; }
        public SimLifetimeStage NewStage { get; private set; }

        /// <summary>
        /// Both stages are stored as given, and equal previous and new stages are not rejected.
        /// </summary>
        public static SimLifetimeStageEvent GetEvent(SimLifetimeStage previousStage, SimLifetimeStage newStage)
        {
            var instance = Reserve();
            instance.PreviousStage = previousStage;
            instance.NewStage = newStage;
            return instance;
        }
    }
}
