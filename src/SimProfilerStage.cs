namespace Carbon.Simulation
{
    /// <summary>
    /// The stages that profiler scopes name inside their category: the target finder's searches
    /// and the target partition's queries.
    /// </summary>
    public enum SimProfilerStage
    {
        TargetFinderHelper_Find,
        TargetFinderHelper_FindTargetsForAbility,
        TargetFinderHelper_FindForAreaOfEffectAttributes,
        TargetPartition_FindWithinRange,
        TargetPartition_FindForLine,
        TargetPartition_FindClosest,
    }
}
