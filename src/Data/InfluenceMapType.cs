namespace Carbon.Simulation.Data
{
    /// <summary>
    /// The influence maps an ability's area can mark for the AI.
    /// </summary>
    public enum InfluenceMapType
    {
        None = 0,
        Threat,
        Defense,
        Support,
    }
}
