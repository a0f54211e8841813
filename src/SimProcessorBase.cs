using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Base of the simulation's processors: each one runs once per tick over the Sim entity process,
    /// timed under its profiler category. Processors that give no category are timed under Other.
    /// </summary>
    public abstract class SimProcessorBase : ProfileableProcessorBase<Sim, SimCreationPayload>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected SimProcessorBase()
            : base(SimProfilerCategory.Other, nameof(SimProcessorBase))
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected SimProcessorBase(SimProfilerCategory category, string name)
            : base(category, name)
        {
        }

        /// <summary>
        /// The passes the processor runs over the entities with a component, by component.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<System.Type, System.Action<Carbon.Core.Entities.Entity<Sim>, IConsistencyRecord>> mProcesses = new System.Collections.Generic.Dictionary<System.Type, System.Action<Carbon.Core.Entities.Entity<Sim>, IConsistencyRecord>>();

        /// <summary>
        /// Declares the pass the processor runs over the entities with the component.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Processes<TEntity, TComponent>(System.Action<Carbon.Core.Entities.Entity<Sim>, IConsistencyRecord> process) where TEntity : Carbon.Core.Entities.EntityType
        {
            mProcesses[typeof(TComponent)] = process;
        }

        /// <summary>
        /// Runs the pass over every entity with the component (the pass declared for it when none is
        /// given).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RunProcess<TComponent>(System.Action<Carbon.Core.Entities.Entity<Sim>, IConsistencyRecord> process, IConsistencyRecord consistencyRecord) where TComponent : class
        {
            process = process ?? (mProcesses.TryGetValue(typeof(TComponent), out var declared) ? declared : null);
            if (process == null || BoundEntityProcess?.EntitySystem == null)
            {
                return;
            }
            var entities = new System.Collections.Generic.List<Carbon.Core.Entities.Entity<Sim>>();
            foreach (Carbon.Core.Entities.Entity<Sim> entity in BoundEntityProcess.EntitySystem.Query().HasAll<TComponent>())
            {
                entities.Add(entity);
            }
            foreach (Carbon.Core.Entities.Entity<Sim> entity in entities)
            {
                process(entity, consistencyRecord);
            }
        }
    }
}
