/*
 * Three-way entity status filter: match either value, only true, or only false.
 */
namespace Carbon.Simulation
{
    public enum EntityStatusState
    {
        Either,
        True,
        False
    }
}
