/*
 * Whether the owner's or the target's position must be inside or outside a power grid.
 */
namespace Carbon.Simulation
{
    public enum PowerGridRequirementType
    {
        OwnerPositionInside,
        OwnerPositionOutside,
        TargetPositionInside,
        TargetPositionOutside
    }
}
