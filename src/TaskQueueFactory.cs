/*
 * Reserve returns a newly constructed TaskQueue on every call, so no two callers share a queue and
 * no queue is pooled or reused.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Makes the queues of task boards.
    /// </summary>
    public static class TaskQueueFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TaskQueue Reserve()
        {
            return new TaskQueue();
        }
    }
}
