namespace Carbon.Simulation
{
    public enum SimProfilerCategory
    {
        /// <summary>
        /// Indices used for profiler scopes; Other is zero and is the catch-all.
        /// </summary>
        Other = 0,
        Movement,
        NavMesh,
        Abilities,
        Goals,
        FogOfWar,
        Projectiles,
        Units,
        AI,
        Commander,
        Buffs,
        ActivationGroups,
        Construction,
        Height,
        Targeting,
        Actions,
        Sight,
        Scripts,
        Snapshots,
        Awareness,
        Harvest,
        Host,
        PowerUp,
        Requirements,
        Weapons,
        Pathfinding,
        Simulation,
        SimController,
        SimControllerDestinationMinusHead,
        CostRatioTimeModifierOrTimePausedMode,
        // The targeting state machines' ticks and state changes, and the target-from-collection
        // targeting state's steps, measured in profiling builds (CARBON_PROFILER).
        TargetingSM_Tick,
        TargetingSM_ChangeTargetingState,
        TargetingSM_ValidateAndUpdateTargets,
        TargetingSM_ValidateAndUpdateTargets__ValidateCurrentAttackTarget,
        TargetingSM_ValidateAndUpdateTargets__GetNextBestTargetFromCollection,
        TargetingSM_ValidateCurrentAttackTarget__ConstructTargetFilterContext,
        TargetingSM__ConstructTargetFilterContext,
        // The target partition's moves between commanders and the proximity searches over the
        // commanders' target collections.
        TargetPartitionProcess,
        EntityProximityService_FindWithinRange,
        EntityProximityService_FindInShape,
        EntityProximityService_TryFindClosestTarget,
        EntityProximityService_TryFindBestTarget,
    }
}
