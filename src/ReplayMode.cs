namespace Carbon.Simulation
{
    public enum ReplayMode
    {
        /// <summary>
        /// Only one replay mode applies per client.
        /// </summary>
        ReplayingGame, // The client is playing back commands recorded in a SIMREPLAY file.
        RecordingGame, // The client has recorded every simulation frame in a SIMREPLAY file.
        ReplaysDisabled, // Replay features are disabled.
    }
}
