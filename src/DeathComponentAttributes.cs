namespace Carbon.Simulation
{
    /// <summary>
    /// The component of an entity that can die and stay as a dead body, which abilities affecting
    /// the dead can target.
    /// </summary>
    public sealed class DeathComponentAttributes
    {
    }
}
