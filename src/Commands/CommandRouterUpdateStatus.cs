/*
 * Outcomes of a command router update step, from disconnection to advancing.
 */
namespace Carbon.Simulation.Commands
{
    enum CommandRouterUpdateStatus
    {
        NetworkDisconnect,
        SyncError,
        PlayerDropSynchronizing,
        StalledOnInput,
        AbleToAdvance
    }
}
