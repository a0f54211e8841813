using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// What a task was invoked for: its kind.
    /// </summary>
    public sealed class TaskInvocationInfo<TTaskType> where TTaskType : TaskTypeBase
    {
        public readonly TTaskType TaskType;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TaskInvocationInfo(TTaskType taskType)
        {
            TaskType = taskType;
        }
    }
}
