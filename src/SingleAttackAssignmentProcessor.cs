/*
 * Nests the sealed task list type that a task board uses for a single attack assignment, derived
 * from TaskList<InfrastructureTaskType>. Create builds a new list and stores the given
 * TaskAttributes in its public Attributes field.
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
    /// The task lists of the task manager's boards: a single attack of the commander's army, and
    /// a single spawn of its minions.
    /// </summary>
    public static class SingleAttackAssignmentProcessor
    {
        public sealed class TaskList : TaskList<InfrastructureTaskType>
        {
            public TaskAttributes Attributes;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static TaskList Create(TaskAttributes attributes)
            {
                return new TaskList { Attributes = attributes };
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void Update(Entity<Sim> entity, ReporterService reporterService)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void GetTasks(Collection<TaskBase<InfrastructureTaskType>> taskCollection)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void RemoveTask(TaskBase<InfrastructureTaskType> task)
            {
            }
        }
    }
}
