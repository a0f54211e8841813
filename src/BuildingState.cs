namespace Carbon.Simulation
{
    /// <summary>
    /// The state a building shows the presentation; a blueprint names the one its building is
    /// placed in (EntityBlueprint.BuildingState).
    /// </summary>
    public enum BuildingState
    {
        None,
        UnderConstruction,
        Constructed,
    }
}
