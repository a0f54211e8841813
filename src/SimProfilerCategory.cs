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
    }
}
