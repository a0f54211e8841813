/*
 * Callback after a simulation tick, given the frame number and its checksum.
 */
using Carbon.Core;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public delegate void AfterSimTickHandler(SimFrameNumber frameNumber, Checksum frameChecksum);
}
