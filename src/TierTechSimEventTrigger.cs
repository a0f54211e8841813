using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Runs an action when the tier tech event it names happens.
    /// </summary>
    public sealed class TierTechSimEventTrigger : SimEventTriggerBase<TierTechEventID>
    {
    }
}
