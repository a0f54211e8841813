namespace Carbon.Simulation
{
    /// <summary> Notifies subscribers that an AbilityOrder has been initialised. </summary>
    public delegate void AbilityOrderInitialisedDelegate(AbilityOrder abilityOrder);
}
