/*
 * Whether a production cancel event concerns the queue or the production itself.
 */
namespace Carbon.Simulation
{
    public enum CancelProductionEventTarget
    {
        Queue,
        Production
    }
}
