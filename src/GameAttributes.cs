using System;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Carbon.Simulation.Path;

namespace Carbon.Simulation
{
    /// <summary>
    /// Global settings asset for a game; the references marked as required must be set, and ranged
    /// values may not go below zero.
    /// </summary>
    [AttributeType]
    public sealed class GameAttributes : ObjectBase
    {
        /// <summary>
        /// Fixed slots into PrimaryResourceInventories, so that array's order has to match these
        /// indices.
        /// </summary>
        public const int kPrimaryResourceIndex = 0;
        public const int kSecondaryResourceIndex = 1;
        public const int kTertiaryResourceIndex = 2;
        public const int kQuaternaryResourceIndex = 3;

        [RequiredReference]
        [PropertyMetadata(true, "Pools", "Pooling", "Configurations for pools of simulation object types and their budgets")]
        public Reference<CompositePoolAttributes> PoolAttributes { get; set; }

        /// <summary>
        /// Measured from the last health loss; zero means a unit stops counting as under attack
        /// right away.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Under Attack Timeout", "Diplomacy Settings", "How long after a unit loses health before it's considered not under attack anymore.")]
        public Real UnderAttackTimeout { get; set; }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Production Spawn Delay", "Production", "The delay (in seconds) between each entity when spawning multiple entities simultaneously for production")]
        public Real ProductionSpawnDelay { get; set; }

        [RequiredReference]
        [PropertyMetadata(true, "DefaultCommanderRelationAttributes", "Diplomacy Settings", "If a commander does not have explicit CommanderRelationAttributes, " +
                                                                                            "these settings will be used to describe diplomacy behaviours.")]
        public Reference<CommanderRelationAttributes> DefaultCommanderRelationAttributes { get; set; }

        /// <summary>
        /// Array order is meaningful: damage goes to the first vital, then the next one down.
        /// </summary>
        [PropertyMetadata(true, "Vital Attributes", "Vitals", "The order in which damage is applied to Vitals, from top down.")]
        public Reference<VitalsAttributes>[] VitalAttributes { get; set; }

        [RequiredReference]
        [PropertyMetadata(true, "Primary Population Inventory", "Inventory", "The main population inventory.")]
        public Reference<InventoryAttributes> PrimaryPopulationInventory { get; set; }

        [RequiredReference]
        [PropertyMetadata(true, "Ability Charge Inventory", "Inventory", "The main ability charge inventory.")]
        public Reference<InventoryAttributes> AbilityChargeInventory { get; set; }

        /// <summary>
        /// Indexed by the kPrimaryResourceIndex to kQuaternaryResourceIndex constants above.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Primary Resource Inventories", "Inventory", "The resource types used in the game.")]
        public Reference<InventoryAttributes>[] PrimaryResourceInventories { get; set; }

        [RequiredReference]
        [PropertyMetadata(true, "AI Attributes", "AI", "Attributes for AI behaviour")]
        public Reference<DolphinAIAttributes> AIAttributes { get; set; }

        /// <summary>
        /// When each ability of an AI group first activates and how many times it may; an ability
        /// without an entry activates at once, once.
        /// </summary>
        public InitialAbilityMapCollection InitialAbilityMaps { get; } = new InitialAbilityMapCollection();

        /// <summary>
        /// The orders the game gives units for the AI.
        /// </summary>
        public SimulationOrders Simulation { get; } = new SimulationOrders();

        /// <summary>
        /// The AI's harvesting priorities, the abilities by their key, the rule by which teams are
        /// friends, and whether two teams match a rule.
        /// </summary>
        public DolphinGameAttributes Dolphin { get; } = new DolphinGameAttributes();

        public AbilityLookup Abilities { get; } = new AbilityLookup();

        public TeamMatchingRules TeamMatchingRulesFriendly => TeamMatchingRules.Friendly;

        public bool Match(TeamAttributes a, TeamMatchingRules rule, TeamAttributes b)
        {
            return rule == TeamMatchingRules.Friendly ? a == b : a != b;
        }

        public enum TeamMatchingRules
        {
            Friendly,
            Hostile,
        }

        public sealed class AbilityLookup
        {
            public AbilityAttributes this[AbilityAttributes ability] => ability;
        }

        /// <summary>
        /// How the AI's task board hands out tasks: the share of its units' health it wants to
        /// keep, the health range it works in, the share of its units people may target, the
        /// time between two assignments, and the time now.
        /// </summary>
        [PropertyMetadata(true, "AI Health Percent Desired", "AI", "The share of its units' health the AI wants to keep.")]
        public Real AIHealthPercentDesired { get; set; } = Real.Half;

        [PropertyMetadata(true, "AI Health Range", "AI", "The health range the AI's task board works in.")]
        public Real AIHealthRange { get; set; } = 1;

        [PropertyMetadata(true, "Human Player Max Target Ratio", "AI", "The share of the AI's units people may target before it defends first.")]
        public Real HumanPlayerMaxTargetRatio { get; set; } = 1;

        [PropertyMetadata(true, "Minimum Time Between Task Assignment", "AI", "The time between two task assignments of a queue.")]
        public Real MinimumTimeBetweenTaskAssignment { get; set; }

        public Real SimTimeStampMs { get; set; }

        /// <summary>
        /// The game data's part of a frame's consistency record: the AI's settings.
        /// </summary>
        public void Hash(IConsistencyRecord consistencyRecord)
        {
            consistencyRecord?.AddElement(sHashName, AIHealthPercentDesired.GetChecksum() ^ AIHealthRange.GetChecksum());
        }

        private static readonly Carbon.Core.Name sHashName = new Carbon.Core.Name("GameAttributes");

        public sealed class InitialAbilityMapCollection
        {
            private readonly System.Collections.Generic.Dictionary<AbilityAttributes, InitialAbilityMap> mMaps = new System.Collections.Generic.Dictionary<AbilityAttributes, InitialAbilityMap>();

            public InitialAbilityMap this[AbilityAttributes ability]
            {
                get { return ability != null && mMaps.TryGetValue(ability, out InitialAbilityMap map) ? map : new InitialAbilityMap { remainingActivations = 1 }; }
                set { mMaps[ability] = value; }
            }
        }

        [RequiredReference]
        [PropertyMetadata(true, "PowerUp Global Attributes", "PowerUp", "")]
        public Reference<PowerUpGlobalAttributes> PowerUpAttributes { get; set; }

        [RequiredReference]
        [PropertyMetadata(true, "Global Movement Attributes", "Movement Settings", "Attributes for general movement tunables global to all moving entities.")]
        public Reference<GlobalMovementAttributes> GlobalMovementAttributes { get; set; }

        [RequiredReference]
        [PropertyMetadata(true, "Global Pathfind Attributes", "Pathfind Settings", "Global attributes for pathfinding.")]
        public Reference<GlobalPathfindAttributes> GlobalPathfindAttributes { get; set; }

        [RequiredReference]
        [PropertyMetadata(true, "Global Status Attributes", "Status Settings", "Attributes that define the actions run when a status is applied to an entity.")]
        public Reference<GlobalStatusAttributes> GlobalStatusAttributes { get; set; }

        /// <summary>
        /// Optional; this reference is not marked as required, so it may be left unset.
        /// </summary>
        [PropertyMetadata(true, "Wall Tag", "Tags", "The tag that defines an entity as a \"wall\".")]
        public Reference<Tag> WallTag { get; set; }

        [PropertyMetadata(true, "Garrison Unload Single Entity Ability", "Abilities", "Ability to unload a single entity for garrison")]
        public Reference<AbilityAttributes> GarrisonUnloadSingleEntityAbility { get; set; }

        [PropertyMetadata(true, "Heap Map Collection", "HeatMap", "Collection of HeatMapAttributes")]
        public Reference<HeatMapAttributes>[] HeatMapAttributes { get; set; }

        [PropertyMetadata(true, "Game Stats To Track", "Stats", "Collection of game stats to track")]
        public Reference<StatAttributesBase>[] StatsToTrack { get; set; }

        [PropertyMetadata(true, "Global Game Stat Attributes", "Stats", "The game stats that the simulation and the presentation each track")]
        public Reference<GlobalGameStatAttributes> GameStatAttributes { get; set; }

        [PropertyMetadata(false, "Terrain", "Terrain", "How the terrain bears on the simulation (sight from height tiers)")]
        public TerrainAttributes Terrain { get; set; } = new TerrainAttributes();
    }
}
