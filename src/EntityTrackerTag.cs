/*
 * Entity kinds an entity tracker can tag, with Entity_None for none.
 */
namespace Carbon.Simulation
{
    public enum EntityTrackerTag
    {
        Entity_None,
        Entity_HQ,
        Entity_Building,
        Entity_Infantry,
        Entity_Vehicle,
        Entity_Ground,
        Entity_Air,
    }
}
