namespace Carbon.Simulation
{
    /// <summary>
    /// The command router's view of one player's command frames, as listed for players whose
    /// commands are missing.
    /// </summary>
    public struct PlayerFrameStatus
    {
    }
}
