namespace Carbon.Simulation
{
    /// <summary>
    /// Outcome of loading a replay; only Success means the replay can be played.
    /// </summary>
    public enum LoadReplayFileState
    {
        Success,
        VersionError,
        FileError,
        MapError
    }
}
