/*
 * Contract for state that reports whether an ability order's action is complete.
 */
namespace Carbon.Simulation
{
    public interface IAbilityOrderCompletionState
    {
        ActionResult IsActionComplete();
    }
}
