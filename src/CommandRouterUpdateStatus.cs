/*
 * Outcome of a command router update: a failure or stall reason, or AbleToAdvance.
 */
namespace Carbon.Simulation
{
    internal enum CommandRouterUpdateStatus
    {
        NetworkDisconnect,
        SyncError,
        PlayerDropSynchronizing,
        StalledOnInput,
        AbleToAdvance,
    }
}
