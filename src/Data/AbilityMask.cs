namespace Carbon.Simulation.Data
{
    /// <summary>
    /// The kinds of ability an AI group handles apart: abilities cast on an order (manual), area
    /// abilities that cast themselves, abilities cast at their caster.
    /// </summary>
    [System.Flags]
    public enum AbilityMask
    {
        None = 0,
        ConstantInitialManual = 1 << 0,
        ConstantPersistentAutomaticAOE = 1 << 1,
        LocalTargetSelf = 1 << 2,
    }

    /// <summary>
    /// When an ability of a group first activates and how many times it may.
    /// </summary>
    public struct InitialAbilityMap
    {
        public Carbon.Core.Numerics.Q64.Real activationDelay;
        public int remainingActivations;
    }
}
