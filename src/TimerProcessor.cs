using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Advances every entity's timers each simulation step.
    /// </summary>
    public sealed class TimerProcessor : SimProcessorBase
    {
        #region EntityProcessor

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TimerProcessor()
        {
            mProcessTimersDelegate = ProcessTimers;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            base.OnInitialize(entityProcess);

            // The timer component and the timer pool live as long as the process (see TimerHelper).
            TimerComponent<Sim>.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            TimerHelper<Sim>.InitializeTimerPool();

            // Every step advances the timers by one tick of the session's settings.
            mDeltaTime = ((SimulationBase)entityProcess).Settings.DeltaTime;

            // The weapon timer handlers of another version (weapon triggers, move state, stop-effect
            // hits, weapon setup, mobile mode transitions) are not here: this version's weapons hold
            // no timers and TimerType has no reload, ready-to-fire, brass, idle or cooldown timers.
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            TimerHelper<Sim>.ShutdownTimerPool();
            TimerComponent<Sim>.ShutdownPooledComponentID();

            base.OnShutdown(entityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess,
                                          IConsistencyRecord consistencyRecord)
        {
            // Runs ProcessTimers once for each entity with timers through the cached delegate,
            // which avoids a new allocation on every step.
            entityProcess.EntitySystem.Query().HasAll<TimerComponent<Sim>>().Do(mProcessTimersDelegate, consistencyRecord);
        }

        #endregion

        #region Timer Evaluation

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessTimers(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            var timerComponent = entity.GetComponent<TimerComponent<Sim>>();

            var timersList = timerComponent.Timers;
            for(var timerIndex = 0; timerIndex < timersList.Count; timerIndex++)
            {
                var timer = timersList[timerIndex];
                // Every timer receives the same delta; inactive ones ignore it inside Tick.
                timer.Tick(mDeltaTime);
            }
        }

        #endregion

        #region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        static TimerProcessor()
        {
            // These label names are built once for all instances.
            sElapsedTimeLabel = "TimerProcessor_ProcessTimers";
            sTimerComponentLabel = "TimerComponent0";
        }

        #endregion

        #region Fields

        private static readonly Name sElapsedTimeLabel;
        private static readonly Name sTimerComponentLabel;
        /// <summary>
        /// The per-step time added to every active timer in ProcessTimers.
        /// </summary>
        private Real mDeltaTime;
        /// <summary>
        /// The delegate is cached, so DoProcess does not allocate a new one on every step.
        /// </summary>
        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessTimersDelegate;

        #endregion
    }
}
