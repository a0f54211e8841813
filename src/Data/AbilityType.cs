namespace Carbon.Simulation.Data
{
    /// <summary>
    /// What an ability does, as the AI's group orders sort abilities.
    /// </summary>
    public enum AbilityType
    {
        None = 0,
        Move,
        Attack,
        MeleeAttack,
        RangeAttack,
        Siege,
        AreaOfEffect,
        Aggro,
        Harvest,
        Produce,
        Construct,
    }

    /// <summary>
    /// When a group's ability list is used: when its members are selected for it, or when the
    /// ability activates.
    /// </summary>
    public enum ActivationCryteria
    {
        Selected = 0,
        Activated,
    }
}
