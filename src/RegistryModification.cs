/*
 * Whether a registry change registered or deregistered something.
 */
namespace Carbon.Simulation
{
    public enum RegistryModification
    {
        Registered,
        Deregistered
    }
}
