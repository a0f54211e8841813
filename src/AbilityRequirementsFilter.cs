/*
 * Combinable bit flags choosing which ability requirement checks apply.
 */
namespace Carbon.Simulation
{
    [System.Flags]
    public enum AbilityRequirementsFilter : uint
    {
        None = 0,

        ActivationCost = 1 << 0,
        ActivationRequirement = 1 << 1,
        Targeting = 1 << 2,
        Cooldown = 1 << 3,

        UpkeepCost = 1 << 4,
        UpkeepRequirement = 1 << 5,

        Locked = 1 << 6,

        ToggleActivation = 1 << 7,

        /// <summary>
        /// Every bit, unnamed ones too, except the two upkeep flags.
        /// </summary>
        AllActivation = ~0U & ~(UpkeepCost | UpkeepRequirement),
        /// <summary>
        /// Every bit but the activation-only flags, so it keeps Targeting and both upkeep flags.
        /// </summary>
        AllUpkeep = ~0U & ~(ActivationCost | ActivationRequirement | Cooldown | Locked | ToggleActivation),
    }
}
