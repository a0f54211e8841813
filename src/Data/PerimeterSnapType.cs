namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Whether a structure is snapped to a perimeter when it is placed.
    /// </summary>
    public enum PerimeterSnapType
    {
        DISABLED,
        ENABLED,
    }
}
