namespace Carbon.Simulation
{
    /// <summary> Alignment can be used on a per-Target basis to determine reactionary behaviour (i.e. positive followers steering toward an alignment target).
    /// Alignment requirements are controlled via simulation abilities. </summary>
    public enum Alignment
    {
        /// <summary>
        /// Neutral is the first member, so it is also the default value.
        /// </summary>
        Neutral,
        Positive,
        Negative
    }
}
