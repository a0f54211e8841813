namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Runs an action when the jump event it names happens.
    /// </summary>
    public sealed class JumpSimEventTrigger : SimEventTriggerBase<JumpTriggerEventID>
    {
    }
}
