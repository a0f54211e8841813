namespace Carbon.Simulation
{
    /// <summary>
    /// Outcome of loading a replay; only Success and VersionSuccess mean the replay can be played.
    /// </summary>
    public enum LoadReplayFileState
    {
        Success,
        VersionError,
        FileError,
        MapError,
        /// <summary>
        /// Loadable, but recorded by another build.
        /// </summary>
        VersionSuccess
    }
}
