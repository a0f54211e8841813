using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// An infrastructure task made on the spot: the list it is of and what it was invoked for; its
    /// casters and targets are the ones it holds.
    /// </summary>
    public sealed class InfrastructureInvocationTask : TaskBase<InfrastructureTaskType>
    {
        public readonly TaskList<InfrastructureTaskType> TaskList;
        public readonly TaskInvocationInfo<InfrastructureTaskType> InvocationInfo;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InfrastructureInvocationTask(TaskList<InfrastructureTaskType> taskList, TaskInvocationInfo<InfrastructureTaskType> invocationInfo)
        {
            TaskList = taskList;
            InvocationInfo = invocationInfo;
        }

        public override Collection<Entity<Sim>> GetBestCasters(Entity<Sim> commanderEntity, ReporterService reporterService) => Casters;

        public override Collection<Target<Sim>> GetTargets() => Targets;
    }
}
