namespace Carbon.Simulation
{
    /// <summary> Used to key the Attributes of a stat sample. </summary>
    public enum StatSampleScope
    {
        /// <summary>
        /// Whether a sample covers the whole game or one player.
        /// </summary>
        Game,
        Player,
    }
}
