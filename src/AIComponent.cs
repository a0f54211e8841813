using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Exceptions;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// A build order for one faction: the rosters it may pick from and the rules that decide which
    /// abilities the opponent uses.
    /// </summary>
    [AttributeType]
    public sealed class AIBuildOrderAttributes : ObjectBase
    {
        [PropertyMetadata(true, "Faction", "BuildOrder", "The faction this build order applies to.")]
        public Reference<Data.FactionAttributes> Faction { [MethodImpl(MethodImplOptions.NoInlining)] get { return _faction; } [MethodImpl(MethodImplOptions.NoInlining)] set { _faction = value; } }
        private Reference<Data.FactionAttributes> _faction;

        [PropertyMetadata(true, "Army Production Priority", "BuildOrder", "")]
        public int ArmyProductionPriority { [MethodImpl(MethodImplOptions.NoInlining)] get { return _armyProductionPriority; } [MethodImpl(MethodImplOptions.NoInlining)] set { _armyProductionPriority = value; } }
        private int _armyProductionPriority;

        [PropertyMetadata(true, "Worker Production Priority", "BuildOrder", "")]
        public int WorkerProductionPriority { [MethodImpl(MethodImplOptions.NoInlining)] get { return _workerProductionPriority; } [MethodImpl(MethodImplOptions.NoInlining)] set { _workerProductionPriority = value; } }
        private int _workerProductionPriority;

        [PropertyMetadata(true, "Rosters", "BuildOrder", "The possible rosters that can be used with this build order")]
        public AIRoster[] Rosters { [MethodImpl(MethodImplOptions.NoInlining)] get { return _rosters; } [MethodImpl(MethodImplOptions.NoInlining)] set { _rosters = value; } }
        private AIRoster[] _rosters;

        [PropertyMetadata(true, "Rules", "BuildOrder", "The list of Rules that define the build order.")]
        public AIBuildRule[] Rules { [MethodImpl(MethodImplOptions.NoInlining)] get { return _rules; } [MethodImpl(MethodImplOptions.NoInlining)] set { _rules = value; } }
        private AIBuildRule[] _rules;
    }

    /// <summary>
    /// Pairs a roster with its army specification; both references are required, so an entry cannot
    /// leave either one empty.
    /// </summary>
    public sealed class AIRoster
    {
        [RequiredReference]
        [PropertyMetadata(true, "Roster", "BuildOrder", "The roster the AI commander will use (it will override any roster specified in the lobby).")]
        public Reference<Data.DefaultRosterAttributes> Roster { [MethodImpl(MethodImplOptions.NoInlining)] get { return _roster; } [MethodImpl(MethodImplOptions.NoInlining)] set { _roster = value; } }
        private Reference<Data.DefaultRosterAttributes> _roster;

        [RequiredReference]
        [PropertyMetadata(true, "Army Specification", "BuildOrder", "The army specification associated with the roster above.")]
        public Reference<AIArmySpecificationAttributes> ArmySpecification { [MethodImpl(MethodImplOptions.NoInlining)] get { return _armySpecification; } [MethodImpl(MethodImplOptions.NoInlining)] set { _armySpecification = value; } }
        private Reference<AIArmySpecificationAttributes> _armySpecification;
    }

    /// <summary>
    /// One prioritised rule: when its requirement holds, the listed abilities are candidates to
    /// run.
    /// </summary>
    public sealed class AIBuildRule
    {
        [PropertyMetadata(true, "Priority", "BuildOrder", "The priority for the build rule. If multiple build rules have the same priority, only the one with the highest priority will be considered. Highest priority starts at 0")]
        public int Priority { [MethodImpl(MethodImplOptions.NoInlining)] get { return _priority; } [MethodImpl(MethodImplOptions.NoInlining)] set { _priority = value; } }
        private int _priority;

        /// <summary>
        /// The property is named Rule but holds the requirement, and it is not marked as required,
        /// unlike Actions.
        /// </summary>
        [PropertyMetadata(true, "Requirements", "BuildOrder", "The requirements defining when the action needs to be executed.")]
        public Reference<RequirementBase> Rule { [MethodImpl(MethodImplOptions.NoInlining)] get { return _rule; } [MethodImpl(MethodImplOptions.NoInlining)] set { _rule = value; } }
        private Reference<RequirementBase> _rule;

        /// <summary>
        /// The order of the array matters, because the first valid action is the one that is
        /// executed.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Possible Actions", "BuildOrder", "The possible actions that match the associate rule and priority. The first valid one in the list will be executed. Eventually all valid ones should be executed in order.")]
        public Reference<Data.AbilityAttributes>[] Actions { [MethodImpl(MethodImplOptions.NoInlining)] get { return _actions; } [MethodImpl(MethodImplOptions.NoInlining)] set { _actions = value; } }
        private Reference<Data.AbilityAttributes>[] _actions;

        /// <summary>
        /// The size of a rule's block, as the infrastructure processor checks it.
        /// </summary>
        public const int kSize = 8;

        /// <summary>
        /// The rule's ability: the first of its possible actions (null without one).
        /// </summary>
        public Data.AbilityAttributes Ability
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (_actions == null)
                {
                    return null;
                }
                for (int i = 0; i < _actions.Length; ++i)
                {
                    if (_actions[i]?.Value != null)
                    {
                        return _actions[i].Value;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The rule's ability constructs a building (its action is a construct action) rather than
        /// producing at one.
        /// </summary>
        public bool IsConstruction
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Ability?.OnCastActions?.Value is Data.ConstructActionProvider; }
        }

        /// <summary>
        /// The rule builds an overflow producer (set once per commander by the build order helper),
        /// and the time left until the rule may be scheduled again.
        /// </summary>
        public bool bIsOverflowBuildRule;
        public Real RecalockSchedularTimer;
    }

    /// <summary>
    /// Per-player opponent state kept in a pool, so every field must go back to its default when
    /// the object is released, or the next player that reuses it would inherit this one's build
    /// order, anchor and tier.
    /// </summary>
    public sealed class AIInfrastructureComponent : PooledComponentBase<Sim, AIInfrastructureComponent>
    {
        public AIBuildOrderAttributes BuildAttributes;
        public AIArmySpecificationAttributes ArmySpecificationsAttributes;
        public Entity<Sim> HQAnchorEntity;
        public Real BuildingAngleOffset;
        public int MaxTechTier;
        public int CurrentTechTier;

        /// <summary>
        /// Created once, with the pooled object, and never replaced, since the field is readonly;
        /// releasing empties it instead of allocating a new one.
        /// </summary>
        public readonly Collection<Entity<Sim>> EntitiesInProduction = new Collection<Entity<Sim>>(BaseSystem<Sim>.MaxEntityPoolCapacity);

        /// <summary>
        /// The entities producing for the AI (those in production).
        /// </summary>
        public Collection<Entity<Sim>> InProduction => EntitiesInProduction;

        /// <summary>
        /// The commander's build state (its build rules and resources, its army tiers), the task
        /// counts of its board when its build slots were last checked, its HQ and the anchors its
        /// buildings are placed around.
        /// </summary>
        public InfrastructureAttributes Attributes = new InfrastructureAttributes();
        public int[] TaskBoardTaskCountsLastChecked;
        public bool HQHasEstablished;
        public Entity<Sim> HQEntity;
        public readonly Collection<Entity<Sim>> AnchorEntities = new Collection<Entity<Sim>>();

        /// <summary>
        /// A commander's build state.
        /// </summary>
        public sealed class InfrastructureAttributes
        {
            public InfrastructureAIAttributes InfrastructureAI = new InfrastructureAIAttributes();

            /// <summary>
            /// The commander's resources, by resource slot (four).
            /// </summary>
            public readonly Collection<int> Resources = new Collection<int>(4);

            public ArmyTierCollection ArmyTiers = new ArmyTierCollection();
        }

        /// <summary>
        /// The commander's copy of the global build data (its rules and their timers), the rule its
        /// build slots follow and the query its buildings are searched with.
        /// </summary>
        public sealed class InfrastructureAIAttributes
        {
            public GlobalAIInfrastructureAttributes GlobalAIInfrastructureAttributes = new GlobalAIInfrastructureAttributes();
            public BuildSlotRule BuildSlotRule;
            public InfrastructureQuery Query = new InfrastructureQuery();
        }

        /// <summary>
        /// How many buildings of one ability the commander keeps queued at once (zero: no limit).
        /// </summary>
        public sealed class BuildSlotRule
        {
            public int MaximumQueuedPerAbility;
        }

        /// <summary>
        /// The bounds the commander's building searches cover.
        /// </summary>
        public sealed class InfrastructureQuery
        {
            public Carbon.Core.Numerics.Q64.Rect QueryBounds;
        }

        /// <summary>
        /// The army specification tiers, from the lowest; Max is the highest tier's index.
        /// </summary>
        public sealed class ArmyTierCollection
        {
            public AIArmySpecificationTier[] Tiers = new AIArmySpecificationTier[0];

            public int Max
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return Tiers.Length - 1; }
            }

            public AIArmySpecificationTier this[int index]
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return Tiers[index]; }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            BuildAttributes = null;
            ArmySpecificationsAttributes = null;
            // The empty handle is the "no anchor" entity value.
            HQAnchorEntity = default;
            HQEntity = default;
            HQHasEstablished = false;
            AnchorEntities.Clear();
            TaskBoardTaskCountsLastChecked = null;
            Attributes = new InfrastructureAttributes();
            BuildingAngleOffset = 0;
            MaxTechTier = 0;
            CurrentTechTier = 0;

            if (EntitiesInProduction.Capacity > BaseSystem<Sim>.MaxEntityPoolCapacity)
            {
                throw new BufferOverflowException("Capacity for " + GetType().Name + ".EntitiesInProduction is bigger than on spawn.");
            }
            if (EntitiesInProduction.Capacity < BaseSystem<Sim>.MaxEntityPoolCapacity)
            {
                throw new BufferUnderflowException("Capacity for " + GetType().Name + ".EntitiesInProduction is smaller than on spawn.");
            }

            // This runs only after both capacity checks pass, so a release that throws leaves the
            // earlier fields reset but the production list still holding its entries.
            EntitiesInProduction.Clear();
        }
    }
}
