/*
 * Whether a register check needs free space or at least one entry.
 */
namespace Carbon.Simulation
{
    public enum RegisterCapacityRequirementType
    {
        HasSpace,
        IsNotEmpty
    }
}
