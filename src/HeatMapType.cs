namespace Carbon.Simulation
{
    public enum HeatMapType
    {
        /// <summary>
        /// Selects which events feed a heat map.
        /// </summary>
        Damage,
        Death
    }
}
