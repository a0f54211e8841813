using Carbon.Core;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// Read-only view of where the simulation is in time.
    /// </summary>
    public interface IFrameController
    {
        /// <summary>
        /// The frame that is current, which may be ahead of the last frame fully processed.
        /// </summary>
        SimFrameNumber CurrentSimFrame { get; }
        SimFrameNumber LastProcessedSimFrame { get; }
        Real TicksPerSecond { get; }

        /// <summary>
        /// The event system the frame hooks of the level's script go to (null: none). The
        /// controller runs no hooks of its own: the script processor runs the script's per-frame
        /// callbacks with the frame, so there is nothing to keep.
        /// </summary>
        void SetLuaHooks(Carbon.Core.Events.IEventSystem eventSystem)
        {
        }
    }
}
