/*
 * Pooled external event that reports an AI commander's current attack wave: its population
 * threshold, the population gathered so far, and the wave's tier and tier count. GetEvent reserves
 * an instance and copies the five values, and Clone builds a new reserved copy from them.
 * OnEventReleased zeroes every number and sets the commander to None so a reused instance holds
 * nothing stale.
 */
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Collections;

namespace Carbon.Simulation
{
#pragma warning disable 0612
    public sealed class AICurAttackWaveDebugInfoEvent : ExternalEvent<AICurAttackWaveDebugInfoEvent>
    {
        public Entity<Sim> CommanderEntity { get; private set; }
        public int CurWavePopulationThreshold { get; private set; }
        public int CurrentWavePopulation { get; private set; }
        public int AttackWaveTier { get; private set; }
        public int AttackWaveTierCount { get; private set; }

        static AICurAttackWaveDebugInfoEvent()
        {
            InitializePool(960);
        }

        public override AICurAttackWaveDebugInfoEvent Clone()
        {
            return GetEvent(CommanderEntity, CurWavePopulationThreshold, CurrentWavePopulation, AttackWaveTier, AttackWaveTierCount);
        }

        protected override void OnEventReleased()
        {
            CommanderEntity = Entity<Sim>.None;
            CurWavePopulationThreshold = 0;
            CurrentWavePopulation = 0;
            AttackWaveTier = 0;
            AttackWaveTierCount = 0;
        }

        /// <summary>
        /// Threshold comes before current population in the arguments, and each value lands in its
        /// matching property even though the assignments run in a different order; for example,
        /// (cmd, 20, 12, 1, 3) gives threshold 20 and population 12.
        /// </summary>
        public static AICurAttackWaveDebugInfoEvent GetEvent(Entity<Sim> commanderEntity, int curWavePopulationThreshold, int currentWavePopulation, int attackWaveTier, int attackWaveTierCount)
        {
            AICurAttackWaveDebugInfoEvent newEvent = Reserve();
            newEvent.CommanderEntity = commanderEntity;
            newEvent.CurrentWavePopulation = currentWavePopulation;
            newEvent.CurWavePopulationThreshold = curWavePopulationThreshold;
            newEvent.AttackWaveTier = attackWaveTier;
            newEvent.AttackWaveTierCount = attackWaveTierCount;
            return newEvent;
        }
    }
}
