namespace Carbon.Simulation
{
    /// <summary>
    /// The kind of the tasks of an AI commander's infrastructure board (production, construction,
    /// harvesting).
    /// </summary>
    public sealed class InfrastructureTaskType : TaskTypeBase
    {
        /// <summary>
        /// The task given when no task of the board is valid: an assignment to a chamber that
        /// does not exist.
        /// </summary>
        public static readonly InfrastructureTaskType NonexistentChamberAssignment = new InfrastructureTaskType();
    }

    /// <summary>
    /// The kind of the tasks of an AI commander's tactical board (its waves and defences).
    /// </summary>
    public sealed class TacticalTaskType : TaskTypeBase
    {
    }
}
