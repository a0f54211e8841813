namespace Carbon.Simulation
{
    /// <summary>
    /// What started an action (an ability, a weapon, a projectile, an entity's lifetime, its starting
    /// actions); actions ask it for the further context interfaces it also implements.
    /// </summary>
    public interface IActionTriggerContext
    {
    }
}
