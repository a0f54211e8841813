using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    using System;
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Core.Map;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Simulation.Data;
    using System.Collections.Generic;

    public struct TaskValidationContext
    {
        public readonly Entity<Sim> Commander;
        public readonly EntityTrackerReporter EntityTrackerReporter;
        public readonly RTSGameMap RTSGameMap;
        public readonly TeamMap TeamMap;

        /// <summary>
        /// Bundles what Validate needs, so tasks do not look up services themselves.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TaskValidationContext(Entity<Sim> commander, EntityTrackerReporter entityTrackerReporter, RTSGameMap rtsGameMap, TeamMap teamMap)
        {
            Commander = commander;
            EntityTrackerReporter = entityTrackerReporter;
            RTSGameMap = rtsGameMap;
            TeamMap = teamMap;
        }
    }

    public class TaskComparer : IComparer<TaskBase>
    {
        public static TaskComparer kDefaultComparer = new TaskComparer();
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Compare(TaskBase x, TaskBase y)
        {
            // Ascending by priority, so lower-priority tasks sort first.
            return x.Priority.CompareTo(y.Priority);
        }
    }

    public abstract class TaskBase
    {
        /// <summary>The time since the task was queued.</summary>
        public Real TimeSinceQueued;

        /// <summary>The status of the task.</summary>
        public TaskStatus Status;

        /// <summary>The entity this task is assigned to.</summary>
        public Entity<Sim> Assignee;

        /// <summary>This task's target.</summary>
        public Target<Sim> Target;

        /// <summary>The ability used to accomplish this task.</summary>
        public AbilityAttributes Ability;

        /// <summary>
        /// Base priority is 1. Tech tasks report 4 and worker tasks report 2.
        /// </summary>
        protected Real mBasePriority = 1;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public abstract bool Validate(TaskValidationContext context);

        /// <summary>Gives the task back to its pool.</summary>
        public abstract void Release();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnReleased()
        {
            // Status returns to Pending, so a reused task starts in the queued state.
            Status = TaskStatus.Pending;
            Assignee = null;
            Target = default;
            Ability = null;
            HighestPriorityTime = Real.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual int GetChecksum()
        {
            // A null assignee contributes 0, which makes the whole checksum 0.
            var assigneeIdentifierChecksum = Assignee == null ? 0 : Assignee.GetChecksum();
            var targetTargetIdentifier = Target.GetHashCode();

            var intermediate = Ability == null
                ? assigneeIdentifierChecksum * targetTargetIdentifier
                : assigneeIdentifierChecksum * targetTargetIdentifier * Ability.GetChecksum();

            // Any zero factor, such as raw time 0 or status 0, gives a checksum of 0. The products
            // wrap on overflow in an unchecked context.
            return (int)TimeSinceQueued.Raw * (int)Status * intermediate;
        }

        public virtual Real Priority { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// The entities the task may be given to, and how far from its target an assignee may be.
        /// </summary>
        public EntityQuery<Sim> EntityQuery;

        public Real AssignmentRange = Real.MaxValue;

        /// <summary>
        /// The time until which the task holds the board's highest priority (zero: it holds none).
        /// </summary>
        public Real HighestPriorityTime;

        /// <summary>
        /// The task waits on its board for an assignee, or it has one.
        /// </summary>
        public bool Pending => Status == TaskStatus.Pending;

        public bool Started => Status == TaskStatus.Assigned;

        /// <summary>
        /// The entity is near enough to the task's target (a task without an entity target takes
        /// any entity).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsClosestTargetWithinAssignmentRange(Entity<Sim> entity)
        {
            if (!entity.IsValid)
            {
                return false;
            }
            if (!Target.TargetIsValid || !entity.TryGetComponent(out PositionComponent position))
            {
                return true;
            }
            Vector3 target = Target.TargetPosition;
            return (position.Position2 - new Vector2(target.X, target.Z)).SqrMagnitude <= AssignmentRange * AssignmentRange;
        }

        /// <summary>
        /// The entity can carry the task out: it has the task's ability (a task without one, any).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanExecute(Entity<Sim> entity)
        {
            return Ability == null || Ability.CanInvoke(entity);
        }

        /// <summary>
        /// The task goes to the entity for the commander: it is running.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Assign(Entity<Sim> entity, Entity<Sim> commander)
        {
            Assignee = entity;
            Status = TaskStatus.Assigned;
        }
    }
}
