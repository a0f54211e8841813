/*
 * Gathers the configuration an AI commander draws on. It holds references to report,
 * entity-tracking, tactical, task-manager, group-ability, build-order, infrastructure and
 * harvesting attribute sets, alongside defense, rally and attack-economy settings. Every reference
 * property except the group-ability collection is marked RequiredReference. RallyHereAbilityCache
 * and AttackEconomy are getter-only and created together with this object, so code works on those
 * same instances rather than replacing them.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class DolphinAIAttributes : ObjectBase
    {
        /// <summary>
        /// The array fields each hold several references. Their setters store the given array
        /// itself, so later changes made through that array show up through the property.
        /// </summary>
        private Reference<ReportBaseAttributes>[] _reportAttributes;
        private Reference<EntityTrackerAttributes> _entityTrackerAttributes;
        private Reference<AITacticalAttributes> _tacticalAttributes;
        private Reference<TaskManagerAttributes>[] _taskManagerAttributesCollection;
        private Reference<AIGroupAbilityActivationAttributes>[] _aiGroupAbilityActivationAttributes;
        private Reference<AIBuildOrderAttributes>[] _buildOrderAttributes;
        private Reference<GlobalAIInfrastructureAttributes> _globalInfrastructureAttributes;
        private Reference<AIHarvestingAttributes> _harvestingAttributes;
        private Real _taskPriorityChangeRate;

        /// <summary>
        /// How far around its units the AI looks for enemies.
        /// </summary>
        [PropertyMetadata(true, "Enemies Within Range Check Radius", "Tasks", "How far around its units the AI looks for enemies.")]
        public Real EnemiesWithinRangeCheckRadius { get; set; } = 8;

        /// <summary>
        /// The team that answers first when the AI is attacked, the share of its units people
        /// target, where its units rally, the abilities that call them there and the economy of
        /// its massive attacks.
        /// </summary>
        [PropertyMetadata(true, "Defense Team", "Tasks", "The team that answers first when the AI is attacked.")]
        public TeamAttributes DefenseTeam { get; set; }

        /// <summary>
        /// Unlike its neighbours, this property has no PropertyMetadata and no initializer, so it
        /// keeps the default Real value until code assigns it.
        /// </summary>
        public Real TargetedByPlayersPercent { get; set; }

        [PropertyMetadata(true, "Rally Here Location", "Tasks", "Where the AI's units rally.")]
        public Vector2 RallyHereLocation { get; set; }

        /// <summary>
        /// Getter-only with an initializer, so one set exists per attributes object and can never
        /// be swapped out. Callers change its contents in place.
        /// </summary>
        public EntityIdSet RallyHereAbilityCache { get; } = new EntityIdSet();

        /// <summary>
        /// Follows the same pattern as RallyHereAbilityCache: a single AIAttackEconomy is created
        /// at construction and is never reassigned.
        /// </summary>
        public AIAttackEconomy AttackEconomy { get; } = new AIAttackEconomy();

        /// <summary>
        /// RequiredReference marks these references as ones the blueprint is expected to supply,
        /// unlike the optional group-ability collection further down.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Report Attributes", "Reports", "The types of game state reports generated during play. These reports are only generated if a CPU commander is in play." )]
        public Reference<ReportBaseAttributes>[] ReportAttributesCollection
        {
            get { return _reportAttributes; }
            set { _reportAttributes = value; }
        }

        [RequiredReference]
        [PropertyMetadata( true, "Entity Tracker Attributes", "Reports", "A set of Attributes so the AI commander can track entities." )]
        public Reference<EntityTrackerAttributes> EntityTrackerAttributes
        {
            get { return _entityTrackerAttributes; }
            set { _entityTrackerAttributes = value; }
        }

        [RequiredReference]
        [PropertyMetadata( true, "AI Tactical Attributes", "Tactical Waves", "Attributes that determine how the AI will launch attack waves" )]
        public Reference<AITacticalAttributes> AITacticalAttributes
        {
            get { return _tacticalAttributes; }
            set { _tacticalAttributes = value; }
        }

        /// <summary>
        /// Holds several candidate sets. Going by the metadata, one of them is picked at random for
        /// each AI commander, so any entry may end up in use.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata( true, "Task Manager Attributes", "Task Manager", "A set of Task Manager Attributes for an AI Commander to choose from, at random." )]
        public Reference<TaskManagerAttributes>[] TaskManagerAttributesCollection
        {
            get { return _taskManagerAttributesCollection; }
            set { _taskManagerAttributesCollection = value; }
        }

        /// <summary>
        /// This is the only reference property here without RequiredReference, so it is not flagged
        /// as required the way the others are.
        /// </summary>
        [PropertyMetadata(true, "AI Group Activation Attributes", "Ability Activation", "Collection of AI Group Ability Activation Attributes" )]
        public Reference<AIGroupAbilityActivationAttributes>[] AIGroupAbilityActivationAttributesCollection
        {
            get { return _aiGroupAbilityActivationAttributes; }
            set { _aiGroupAbilityActivationAttributes = value; }
        }

        /// <summary>
        /// An array like the task-manager collection, so several build orders can be listed for one
        /// AI.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata( true, "Build Order Attributes", "Build Orders", "A (future) collection of build order attributes used by an AI commander to define how to build its base." )]
        public Reference<AIBuildOrderAttributes>[] BuildOrderAttributes
        {
            get { return _buildOrderAttributes; }
            set { _buildOrderAttributes = value; }
        }

        [RequiredReference]
        [PropertyMetadata(true, "Global Infrastructure Attributes", "Reports", "Attributes common to all AI Commander for base and army building." )]
        public Reference<GlobalAIInfrastructureAttributes> GlobalInfrastructureAttributes
        {
            get { return _globalInfrastructureAttributes; }
            set { _globalInfrastructureAttributes = value; }
        }

        [RequiredReference]
        [PropertyMetadata( true, "Harvesting Attributes", "Harvesting", "Attributes that define some global data for harvesting.")]
        public Reference<AIHarvestingAttributes> HarvestingAttributes
        {
            get { return _harvestingAttributes; }
            set { _harvestingAttributes = value; }
        }

        /// <summary>
        /// The property name differs in spelling from its backing field, so code or data that binds
        /// to it must use the property name exactly as written.
        /// </summary>
        [PropertyMetadata(true, "Task Priority Change Rate", "Task Priority", "The rate at which a task priority change when the task has been waiting for too long")]
        public Real TaskPrioriyChangeRate
        {
            get { return _taskPriorityChangeRate; }
            set { _taskPriorityChangeRate = value; }
        }
    }
}
