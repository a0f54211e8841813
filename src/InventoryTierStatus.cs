/*
 * Flags for whether a tier was active before and whether it is active now.
 */
namespace Carbon.Simulation
{
    [System.Flags]
    public enum InventoryTierStatus
    {
        PreviouslyActive = 0x1,
        CurrentlyActive = 0x2
    }
}
