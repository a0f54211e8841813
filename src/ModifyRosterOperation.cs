/*
 * Whether a roster change adds to it or replaces it.
 */
namespace Carbon.Simulation
{
    public enum ModifyRosterOperation
    {
        Add,
        Replace,
    }
}
