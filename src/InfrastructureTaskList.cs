/*
 * Holds infrastructure tasks in a list whose blocking flag and name are fixed when it is built.
 * GetTasks copies them out to a caller's collection, and RemoveTask takes one out.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// A list of infrastructure tasks: blocking or not, its capacity and its name.
    /// </summary>
    public sealed class InfrastructureTaskList : TaskList<InfrastructureTaskType>
    {
        public readonly bool IsBlocking;
        public readonly string Name;
        public readonly Collection<TaskBase<InfrastructureTaskType>> Tasks;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InfrastructureTaskList(bool isBlocking, int capacity, string name)
        {
            IsBlocking = isBlocking;
            Name = name;
            // The capacity only sizes the new collection; it does not limit how many tasks may be
            // added later.
            Tasks = new Collection<TaskBase<InfrastructureTaskType>>(capacity);
        }

        /// <summary>
        /// The list has no per-frame work, so an update leaves the tasks unchanged.
        /// </summary>
        public override void Update(Entity<Sim> entity, ReporterService reporterService)
        {
        }

        /// <summary>
        /// Appends to the caller's collection without clearing it first, so tasks gathered from
        /// earlier lists are kept ahead of these.
        /// </summary>
        public override void GetTasks(Collection<TaskBase<InfrastructureTaskType>> taskCollection)
        {
            for (int i = 0; i < Tasks.Count; ++i)
            {
                taskCollection.Add(Tasks[i]);
            }
        }

        public override void RemoveTask(TaskBase<InfrastructureTaskType> task)
        {
            Tasks.Remove(task);
        }
    }
}
