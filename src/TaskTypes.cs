namespace Carbon.Simulation
{
    /// <summary>
    /// The kind of the tasks of an AI commander's infrastructure board (production, construction,
    /// harvesting).
    /// </summary>
    public sealed class InfrastructureTaskType : TaskTypeBase
    {
    }

    /// <summary>
    /// The kind of the tasks of an AI commander's tactical board (its waves and defences).
    /// </summary>
    public sealed class TacticalTaskType : TaskTypeBase
    {
    }
}
