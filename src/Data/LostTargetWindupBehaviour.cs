/*
 * Choices for what a windup does when its target is lost.
 */
namespace Carbon.Simulation.Data
{
    public enum LostTargetWindupBehaviour
    {
        Cancel,
        TargetLastPosition,
        TargetLastEntity
    }
}
