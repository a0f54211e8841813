/*
 * Which way an item moves between the production queue and a slot.
 */
namespace Carbon.Simulation
{
    public enum ProductionMoveDirection
    {
        FromQueueToSlot,
        FromSlotToQueue
    }
}
