namespace Carbon.Simulation
{
    /// <summary>
    /// Where a harvester is headed, kept in its own copy of the harvester target finder (targets
    /// and the resource requirements of the nodes it looks for); the harvester initializer gives it
    /// to every harvester.
    /// </summary>
    public sealed class HarvesterMovementComponent
    {
        public readonly HarvesterTargetFinderAttributes HarvesterTargetFinderAttributesInstance = new HarvesterTargetFinderAttributes();
    }
}
