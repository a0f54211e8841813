namespace Carbon.Simulation
{
    /// <summary>
    /// Marks a suspended entity. SuspendedProcessor adds it on a Suspend request and removes it on
    /// an Unsuspend request.
    /// </summary>
    public sealed class SuspendedFlag
    {
    }
}
