/*
 * A stat buffer of per-player samples whose constructor passes a fixed size of 16 to the base
 * buffer.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Profiling;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;
using Carbon.Core.Collections.Buffer;

namespace Carbon.Simulation
{
    public sealed class PerPlayerStatBuffer : StatBuffer<PerPlayerStatSample>
    {
        private const int kBufferSize = 16;

        public PerPlayerStatBuffer() : base(kBufferSize) { }
    }
}
