namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Runs an action when the displacement event it names happens.
    /// </summary>
    public sealed class DisplacementSimEventTrigger : SimEventTriggerBase<DisplacementTriggerEventID>
    {
    }
}
