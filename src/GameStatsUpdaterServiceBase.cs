using System.Collections.Generic;
using Carbon.Core;
using Carbon.Core.Services;
using Carbon.Attributes;
using Carbon.Core.Collections.Extensions;

namespace Carbon.Simulation
{
    public class GameStatsUpdaterServiceBase : IDependentSubsystem, IUse<GameAttributes>
    {
        /// <summary>
        /// The number of stats is known at compile-time based on the Carbon.Attributes library, containing 
        /// <see href="Carbon.Simulation.Data.md"/>. As such, there are a fixed number of statistics.
        /// </summary>
        public const int kExpectedStatCount = 50;

        protected GameAttributes mGameAttributes;

        protected readonly Dictionary<Suid, StatUpdaterBase> mStatUpdaters = new Dictionary<Suid, StatUpdaterBase>(kExpectedStatCount);
        protected readonly Dictionary<Suid, StatAttributesBase> mStatsToInitScratchpad = new Dictionary<Suid, StatAttributesBase>(kExpectedStatCount);

        void IUse<GameAttributes>.Bind(GameAttributes service)
        {
            mGameAttributes = service;
        }

        void IUse<GameAttributes>.Unbind(GameAttributes service)
        {
            mGameAttributes = null;
        }

        /// <summary>
        /// Registers every stat updater so the service context manages their bindings. The context
        /// asks for dependents before any SetUp, once GameAttributes is bound, so the updaters are
        /// built here.
        /// </summary>
        void IDependentSubsystem.AddSubsystemDependents(ServiceContext context)
        {
            CreateStatUpdaters();
            foreach (var updater in mStatUpdaters.Values)
            {
                context.AddSubsystemDependent(updater);
            }
        }

        /// <summary>
        /// Every updater ticks before any produces samples, so sampling sees a tick that has
        /// finished for all stats.
        /// </summary>
        public void Update()
        {
            // "Tick" or accumulates sampleable data.
            foreach (StatUpdaterBase statUpdater in mStatUpdaters.Values)
            {
                statUpdater.Tick();
            }

            // Converts accumulated data into sampleable form.
            // Should be a separate step of pulling the producer as that way
            // we decouple tickable aspect from producible aspect.
            foreach (StatUpdaterBase statUpdater in mStatUpdaters.Values)
            {
                if (statUpdater.IsDirty())
                {
                    // Clean updaters are skipped, so only changed stats produce new samples.
                    statUpdater.ProduceSamples();
                }
            }
        }

        protected virtual void CreateStatUpdaters()
        {
        }

        public bool TryGetStatUpdater(Suid statID, out StatUpdaterBase statUpdater)
        {
            return mStatUpdaters.TryGetValue(statID, out statUpdater);
        }
    }
}
