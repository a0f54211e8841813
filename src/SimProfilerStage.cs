namespace Carbon.Simulation
{
    /// <summary>
    /// The stages that profiler scopes name inside their category: the target finder's searches.
    /// </summary>
    public enum SimProfilerStage
    {
        TargetFinderHelper_Find,
        TargetFinderHelper_FindTargetsForAbility,
        TargetFinderHelper_FindForAreaOfEffectAttributes,
    }
}
