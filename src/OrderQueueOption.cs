/*
 * How a new order joins a queue: appended, pushed, or after clearing it.
 */
namespace Carbon.Simulation
{
    public enum OrderQueueOption
    {
        Enqueue,
        Push,
        ClearAndEnqueue
    }
}
