namespace Carbon.Simulation
{
    /// <summary> Used to determine if a target should reveal itself or remain hidden based on detection </summary>
    public enum SpotState
    {
        /// <summary>
        /// Revealed and Spotted are separate ways of being visible.
        /// </summary>
        Hidden,
        Revealed,
        Spotted,
    }
}
