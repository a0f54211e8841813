namespace Carbon.Simulation
{
    /// <summary>
    /// The steps the construction queue processor takes a construction request through: its costs
    /// paid (Requirements), its resources gathered, its site made (CreatingEntity).
    /// </summary>
    public enum ConstructionState
    {
        Requirements,
        GatheringResources,
        CreatingEntity,
    }
}
