using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation {
    public sealed class AITacticalComponent : PooledComponentBase<Sim, AITacticalComponent>
    {
        #region Fields

        // Tactical AI information
        public AITacticalAttributes Attributes;

        public int AttackWaveTier;

        public int AttackWaveTierCount;

        /// <summary>
        /// The ability the team produces its units with.
        /// </summary>
        public AbilityAttributes UnitProductionAbility;

        public AttackWave Wave;

        #endregion

        #region Tactical state

        /// <summary>
        /// When the team falls back to its base, how it attacks, which enemy it attacks first and
        /// how its waves are counted.
        /// </summary>
        [System.Flags]
        public enum RetreatRule
        {
            None = 0,
            Base = 1 << 0,
        }

        [System.Flags]
        public enum AttackingRules
        {
            NoCondition = 0,
            PreparingCondition = 1 << 0,
            SpareResourcesCondition = 1 << 1,
        }

        public enum AttackingRuleSets
        {
            NoPreparation,
            HaveSpareResources,
        }

        public enum TacticalState
        {
            Idle,
            Preparing,
            Attacking,
        }

        public enum EnemyPriorityOrder
        {
            None,
            First,
            Second,
            Third,
            Random,
        }

        /// <summary>
        /// The rule of a retreat to the base: below what share of health, after how long without
        /// an attack, with what share of the wave still alive.
        /// </summary>
        public sealed class BaseRetreatRule
        {
            public float RetreatHealthPercentage;
            public Carbon.Core.Numerics.Q64.Real RetreatTimeMilliseconds = Carbon.Core.Numerics.Q64.Real.MaxValue;
            public float RetreatWavePercentAlive;
        }

        public RetreatRule RetreatRules;
        public readonly BaseRetreatRule BaseRetreatStyle = new BaseRetreatRule();
        public bool IsTeamAttackReady;
        public Carbon.Core.Numerics.Q64.Real TimeSinceLastAttack;
        public int CurrentAttackWaveIndex;
        public float PreparingAttackRatio = 0.5f;
        public int DefaultWaveSize;
        public AttackingRules AttackRule;
        public AttackingRuleSets AttackingRuleSet;
        public TacticalState State { [MethodImpl(MethodImplOptions.NoInlining)] get; private set; }
        public int LaunchedWaveCount;
        public int MaxAttackWaves;
        public bool IsTeamDefending;
        public EnemyPriorityOrder StartingPriorityOrder = EnemyPriorityOrder.First;
        public readonly Carbon.Core.Collections.Collection<Carbon.Core.Entities.Entity<Sim>> AssignedCommanders = new Carbon.Core.Collections.Collection<Carbon.Core.Entities.Entity<Sim>>();
        public readonly Carbon.Core.Collections.Collection<Carbon.Core.Entities.Entity<Sim>> DefenseCommanders = new Carbon.Core.Collections.Collection<Carbon.Core.Entities.Entity<Sim>>();
        public readonly Carbon.Core.Collections.Collection<Carbon.Core.Entities.Entity<Sim>> AssignedEntities = new Carbon.Core.Collections.Collection<Carbon.Core.Entities.Entity<Sim>>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ChangeState(TacticalState state)
        {
            State = state;
        }

        /// <summary>
        /// The team's tactics start over: no wave launched, idle, nothing assigned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetToDefaultState()
        {
            State = TacticalState.Idle;
            LaunchedWaveCount = 0;
            CurrentAttackWaveIndex = 0;
            IsTeamAttackReady = false;
            IsTeamDefending = false;
            TimeSinceLastAttack = Carbon.Core.Numerics.Q64.Real.Zero;
            AssignedCommanders.Clear();
            DefenseCommanders.Clear();
            AssignedEntities.Clear();
        }

        /// <summary>
        /// The team's current wave is launched when its population has reached its threshold:
        /// the wave's group heads for the wave's target, the next wave is set up with its
        /// threshold grown, and the team is attacking.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LaunchAttackWave(Team<Sim> team, object reporter)
        {
            if (Wave == null || Wave.CurrentWavePopulation < Wave.LaunchWavePopulationThreshold || !Wave.Target.TargetIsValid || Wave.WaveEntities.Count == 0)
            {
                return;
            }

            AIGroupService groupService = AIGroupService.Of(team.Commander);
            Carbon.Core.Entities.Entity<Sim> group = groupService == null ? default : groupService.GetArmyGroup(team.Commander);
            if (!group.IsValid)
            {
                return;
            }

            groupService.SetGroupMoveTarget(group, Wave.Target);
            for (int i = 0; i < Wave.WaveEntities.Count; ++i)
            {
                AssignedEntities.Add(Wave.WaveEntities[i]);
            }
            if (!AssignedCommanders.Contains(group))
            {
                AssignedCommanders.Add(group);
            }

            ++LaunchedWaveCount;
            TimeSinceLastAttack = Carbon.Core.Numerics.Q64.Real.Zero;
            State = TacticalState.Attacking;
            IsTeamAttackReady = false;

            // The next wave waits for a population grown by the wave modifier.
            AITacticalWaveAttributes waveAttributes = Wave.WaveAttributes;
            Wave = new AttackWave();
            Wave.Initialize(waveAttributes, LaunchedWaveCount);
        }

        /// <summary>
        /// The team's defenders head for the target (the base they defend).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendDefenders(Team<Sim> team, Target<Sim> target, object reporter)
        {
            for (int i = 0; i < DefenseCommanders.Count; ++i)
            {
                AIGroupService.Of(DefenseCommanders[i])?.SetGroupMoveTarget(DefenseCommanders[i], target);
            }
            IsTeamDefending = true;
        }

        #endregion

        #region PooledComponentBase

        /// <summary>
        /// Every field is reset on release, so a reused component starts with no wave or tier
        /// state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Data
            Attributes = default;
            AttackWaveTier = default;
            AttackWaveTierCount = default;

            // Tactical AI State
            Wave = default;
            ResetToDefaultState();
            RetreatRules = RetreatRule.None;
            AttackRule = AttackingRules.NoCondition;
        }

        #endregion
    }
}
