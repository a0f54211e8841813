namespace Carbon.Simulation
{
    /// <summary>
    /// The kind of a task; task bases, lists and pools are constrained to it.
    /// </summary>
    public abstract class TaskTypeBase
    {
    }
}
