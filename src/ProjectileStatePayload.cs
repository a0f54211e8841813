namespace Carbon.Simulation
{
    /// <summary>
    /// What the projectile processor hands a projectile state for one tick.
    /// </summary>
    public sealed class ProjectileStatePayload
    {
    }
}
