/*
 * Scans a task board's queues, each only up to its entry in TaskQueueCounts rather than its list
 * length, to count, collect or find tasks by ability, assignee or type, and adds or removes tasks.
 * AddTask keeps a queue's list and count in step by appending and incrementing; a list entry
 * beyond the recorded count is never visited by the readers.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Collections;
    using Carbon.Core.Entities;
    using Carbon.Simulation.Data;

    public static class TaskBoardHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int CountTaskOccurences(TaskBoardComponent taskBoard, AbilityAttributes ability)
        {
            var counter = 0;

            // Each queue is read only up to its recorded count. Abilities compare by reference, so
            // passing null counts the tasks that have no ability.
            var queueCounts = taskBoard.TaskQueueCounts;
            var queueIndex = 0;
            // Scanning visits every queue; empty queues contribute nothing.
            while (queueIndex < taskBoard.TaskQueues.Count)
            {
                var queue = taskBoard.TaskQueues[queueIndex].Tasks;
                var queueCount = queueCounts[queueIndex];
                for (int i = 0; i < queueCount; i++)
                {
                    var task = queue[i];
                    if (task.Ability == ability)
                    {
                        counter++;
                    }
                }
                queueIndex++;
            }

            return counter;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int CountTaskOccurences(TaskBoardComponent taskBoard, Entity<Sim> assignee)
        {
            var counter = 0;

            var queueCounts = taskBoard.TaskQueueCounts;

            var queueIndex = 0;
            // Visits every queue, like the ability overload.
            while (queueIndex < taskBoard.TaskQueues.Count)
            {
                var queue = taskBoard.TaskQueues[queueIndex].Tasks;
                var queueCount = queueCounts[queueIndex];
                for (int i = 0; i < queueCount; i++)
                {
                    var task = queue[i];
                    // Assignees compare by reference; passing null counts the tasks that no entity
                    // has taken.
                    if (task.Assignee == assignee)
                    {
                        counter++;
                    }
                }
                queueIndex++;
            }

            return counter;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetTasksForAssignee(TaskBoardComponent taskBoard, Entity<Sim> assignee, Collection<TaskBase> tasks)
        {
            var count = 0;

            var queueCounts = taskBoard.TaskQueueCounts;

            var queueIndex = 0;
            while (queueIndex < taskBoard.TaskQueues.Count)
            {
                var queue = taskBoard.TaskQueues[queueIndex].Tasks;
                var queueCount = queueCounts[queueIndex];
                for (int i = 0; i < queueCount; i++)
                {
                    var task = queue[i];
                    if (task.Assignee == assignee)
                    {
                        // Appends to the caller's list without clearing it first; the return value
                        // counts only the tasks added by this call.
                        tasks.Add(task);
                        count++;
                    }
                }
                queueIndex++;
            }

            return count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TaskBase GetFirstTaskOfType<TTask>(TaskBoardComponent taskBoard, TaskQueueType taskQueue)
            where TTask : TaskBase
        {
            // Reads only the one queue whose index is the queue type's numeric value. Returns the
            // first task of the type in queue order, or null.
            var queue = taskBoard.TaskQueues[(int)taskQueue].Tasks;
            var count = taskBoard.TaskQueueCounts[(int)taskQueue];

            for (int i = 0; i < count; i++)
            {
                if (queue[i] is TTask task)
                {
                    return task;
                }
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasTaskWithAbility(TaskBoardComponent taskBoard, TaskQueueType taskQueue, AbilityAttributes ability)
        {
            var queue = taskBoard.TaskQueues[(int)taskQueue].Tasks;
            var count = taskBoard.TaskQueueCounts[(int)taskQueue];

            for (var i = 0; i < count; i++)
            {
                // Stops at the first task in the queue whose ability matches.
                if (queue[i].Ability == ability)
                {
                    return true;
                }
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReleaseTask(TaskBase task, TaskBoardComponent taskBoard)
        {
            // The queue searched is the one whose index equals the task's Status, so a task is
            // found only in the queue that matches its status.
            var queue = taskBoard.TaskQueues[(int)task.Status].Tasks;
            var count = taskBoard.TaskQueueCounts[(int)task.Status];

            for (var i = 0; i < count; ++i)
            {
                var queueTask = queue[i];
                if (queueTask == task)
                {
                    // The task is reset and leaves the list, which the queue count follows.
                    queueTask.OnReleased();
                    // OnReleased runs before RemoveAt and resets the task's status to Pending. The
                    // break stops after the first match.
                    queue.RemoveAt(i);
                    break;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddTask(TaskBase task, TaskQueueType queue, TaskBoardComponent taskBoard)
        {
            taskBoard.TaskQueues[(int)queue].Tasks.Add(task);
            var count = taskBoard.TaskQueueCounts[(int)queue];
            // For example, a queue count of 3 becomes 4 as the task is appended, so the scanned
            // range covers the new task.
            taskBoard.TaskQueueCounts[(int)queue] = ++count;
        }
    }
}
