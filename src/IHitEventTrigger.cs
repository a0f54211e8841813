/*
 * Reports the kind of hit event a trigger produces.
 */
namespace Carbon.Simulation
{
    public interface IHitEventTrigger
    {
        HitEvent.HitType GetHitType();
    }
}
