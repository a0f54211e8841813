/*
 * Outcome of a sim controller step: no tick, success, a stall reason, or an error.
 */
namespace Carbon.Simulation
{
    public enum SimControllerResultType
    {
        NoTick,
        OK,
        SyncError,
        Disconnect,
        StalledOnPresentation,
        StalledOnInput,
        StalledOnPlayerDropSynchronization,
        Error
    }
}
