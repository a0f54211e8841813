namespace Carbon.Simulation
{
    /// <summary>
    /// A stat's sample queue as the game-stats service hands it out; each stat casts it back to the
    /// StatBuffer of its own sample type.
    /// </summary>
    public interface IStatBuffer
    {
    }
}
