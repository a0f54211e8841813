/*
 * States of one action run: ready, running, succeeded or failed.
 */
namespace Carbon.Simulation
{
    public enum ActionResult
    {
        Ready,
        Executing,
        Success,
        Failure
    };
}
