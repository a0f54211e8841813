/*
 * Two task bases for the AI task boards. TaskBase<TTaskType> holds what a task invokes (ability,
 * casters, targets, priority and attributes) and declares GetBestCasters and GetTargets.
 * TaskBase<TTask, TAttributes, TTaskType> builds on TaskPool. Its Create reserves an instance from
 * that task type's pool, or gets a new one, stores the typed attributes and calls the OnInitialize
 * hook, which concrete tasks override, with the commander and the reporter service.
 */
using System;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public class TaskBase<TTask, TAttributes, TTaskType> : TaskPool<TTask, TAttributes, TTaskType>
        where TTask : TaskBase<TTask, TAttributes, TTaskType>, new()
        where TAttributes : TaskAttributes
        where TTaskType : TaskTypeBase
    {
        #region Instance
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("Parameterless constructor required for pooling; not intended for use from code.",false)]
        protected TaskBase() {}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TTask Create(Entity<Sim> commanderEntity, TAttributes attributes, ReporterService reporterService)
        {
            TTask task = Reserve();
            task.Initialize(commanderEntity, attributes, reporterService);
            return task;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(Entity<Sim> commanderEntity, TAttributes attributes, ReporterService reporterService)
        {
            // Attributes is set before OnInitialize so an override can already read it. The base
            // stores it as TaskAttributes, so typed access needs a cast back to TAttributes.
            this.Attributes = attributes;
            this.OnInitialize(commanderEntity, reporterService);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnInitialize(Entity<Sim> commanderEntity, ReporterService reporterService) {}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Collection<Entity<Sim>> GetBestCasters(Entity<Sim> commanderEntity, ReporterService reporterService)
        {
            // Concrete tasks that don't override these two methods hand null to their callers, not
            // an empty collection.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Collection<Target<Sim>> GetTargets()
        {
            return null;
        }
        #endregion
    }

    public abstract class TaskBase<TTaskType>
        where TTaskType : TaskTypeBase
    {
        #region Instance
        private int mPriority;
        private TaskAttributes mAttributes;

        public abstract Collection<Entity<Sim>> GetBestCasters(Entity<Sim> commanderEntity, ReporterService reporterService);

        public abstract Collection<Target<Sim>> GetTargets();
        #endregion

        #region IPrioritizable
        public int Priority
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mPriority; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mPriority = value; }
        }
        #endregion

        #region Invocation
        /// <summary>
        /// What the task invokes: the ability, the casters that may cast it and the targets (one
        /// per caster), the caster count and priority the infrastructure manager reports, and the
        /// targets as text.
        /// </summary>
        public AbilityAttributes AbilityAttributes;

        public readonly Collection<Entity<Sim>> Casters = new Collection<Entity<Sim>>();

        public readonly Collection<Target<Sim>> Targets = new Collection<Target<Sim>>();

        public int CasterCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Casters.Count; }
        }

        public int TaskPriority
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Priority; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string PrintTargets()
        {
            var text = new System.Text.StringBuilder();
            for (int i = 0; i < Targets.Count; ++i)
            {
                // The separator goes only before the second and later entries, and each target
                // prints its entity when UseTargetEntity is set, otherwise its position. For
                // example, entity E then position P give "E, P", and an empty list gives "".
                text.Append(i == 0 ? "" : ", ").Append(Targets[i].UseTargetEntity ? Targets[i].TargetEntity.ToString() : Targets[i].TargetPosition.ToString());
            }
            return text.ToString();
        }
        #endregion

        #region ITaskComponent
        public TaskAttributes Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mAttributes; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mAttributes = value; }
        }
        #endregion
    }
}
