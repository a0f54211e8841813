/*
 * Base for a list of tasks of one task type: it updates against an entity and a reporter service,
 * hands its tasks out through a collection the caller passes in, and removes a given task.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;

using static Carbon.Core.Assertion;

using Carbon.Core.Collections;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public abstract class TaskList<TTaskType>
        where TTaskType : TaskTypeBase
    {
        public abstract void Update(Entity<Sim> entity, ReporterService reporterService);
        public abstract void GetTasks(Collection<TaskBase<TTaskType>> taskCollection);
        public abstract void RemoveTask(TaskBase<TTaskType> task);
    }
}
