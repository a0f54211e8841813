/*
 * Callback reporting a controller result and the frame it concerns.
 */
using Carbon.Core;

namespace Carbon.Simulation
{
    public delegate void SimTickResult(SimControllerResultType result, SimFrameNumber frameNo);
}
