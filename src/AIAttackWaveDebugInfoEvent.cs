/*
 * Pooled external event that carries debug data for an AI commander's attack wave: the attack and
 * follow targets, the population threshold that launches the wave, the wave's tier and tier count,
 * and a text describing how the target was found. GetEvent fills every field of a reserved
 * instance, Clone copies all seven values into another reserved instance, and OnEventReleased puts
 * them back to neutral values.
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
    public sealed class AIAttackWaveDebugInfoEvent : ExternalEvent<AIAttackWaveDebugInfoEvent>
    {
        public Entity<Sim> CommanderEntity { get; private set; }

        public Target<Sim> AttackTarget { get; private set; }
        public Target<Sim> FollowTarget { get; private set; }

        public int LaunchWavePopulationThreshold { get; private set; }

        public int AttackWaveTier { get; private set; }
        public int AttackWaveTierCount { get; private set; }
        public string FindTargetWay { get; private set; }

        static AIAttackWaveDebugInfoEvent()
        {
            InitializePool(960);
        }

        public override AIAttackWaveDebugInfoEvent Clone()
        {
            return GetEvent(CommanderEntity, AttackTarget, FollowTarget, LaunchWavePopulationThreshold, AttackWaveTier, AttackWaveTierCount, FindTargetWay);
        }

        protected override void OnEventReleased()
        {
            CommanderEntity = Entity<Sim>.None;
            AttackTarget = Target<Sim>.None;
            FollowTarget = Target<Sim>.None;
            LaunchWavePopulationThreshold = 0;
            // Tier resets to -1 rather than 0, so a released instance reads differently from
            // AICurAttackWaveDebugInfoEvent, which resets its tier to 0.
            AttackWaveTier = -1;
            AttackWaveTierCount = 0;
            FindTargetWay = string.Empty;
        }

        /// <summary>
        /// All seven values are stored as given, and tier is not checked against tier count.
        /// </summary>
        public static AIAttackWaveDebugInfoEvent GetEvent(Entity<Sim> commanderEntity, Target<Sim> attackTarget, Target<Sim> followTarget, int launchWavePopulationThreshold, int attackWaveTier, int attackWaveTierCount, string findTargetWay)
        {
            AIAttackWaveDebugInfoEvent newEvent = Reserve();
            newEvent.CommanderEntity = commanderEntity;
            newEvent.AttackTarget = attackTarget;
            newEvent.FollowTarget = followTarget;
            newEvent.LaunchWavePopulationThreshold = launchWavePopulationThreshold;
            newEvent.AttackWaveTier = attackWaveTier;
            newEvent.AttackWaveTierCount = attackWaveTierCount;
            newEvent.FindTargetWay = findTargetWay;
            return newEvent;
        }
    }
}
