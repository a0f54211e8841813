namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Runs an action when the projectile event it names happens.
    /// </summary>
    public sealed class ProjectileSimEventTrigger : SimEventTriggerBase<ProjectileTriggerEventID>
    {
    }
}
