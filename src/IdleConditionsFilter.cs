/*
 * Combinable flags naming the conditions an idle check considers.
 */
namespace Carbon.Simulation
{
    [System.Flags]
    public enum IdleConditionsFilter
    {
        None = 0,
        Orders = 1 << 0,
        Movement = 1 << 1,
        Weapons = 1 << 2
    }
}
