namespace Carbon.Simulation
{
    /// <summary>
    /// Marks the ID space of ability orders (ID&lt;IAbilityOrderID&gt;).
    /// </summary>
    public interface IAbilityOrderID
    {
    }
}
