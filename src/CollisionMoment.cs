/*
 * Whether a collision event marks the start or the end of contact.
 */
namespace Carbon.Simulation
{
    public enum CollisionMoment
    {
        Enter,
        Exit
    }
}
