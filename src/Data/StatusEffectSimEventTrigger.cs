namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Runs an action when the status effect event it names happens.
    /// </summary>
    public sealed class StatusEffectSimEventTrigger : SimEventTriggerBase<StatusEffectTriggerEventID>
    {
    }
}
