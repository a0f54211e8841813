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

        [PropertyMetadata(true, "Max Simultaneous Builds", "Construction", "The constructions a constructor may have queued or under way before its requests are refused (at most the construction queue's slots less its free one)")]
        public int MaxSimultaneousBuilds { get; set; }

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
        /// The highest tech tier of the game, as the AI's army production reads it.
        /// </summary>
        [PropertyMetadata(true, "Tier", "AI", "The highest tech tier of the game.")]
        public int Tier { get; set; } = 1;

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

        /// <summary>
        /// Optional like the wall tag; while it is unset no entity may jump.
        /// </summary>
        [PropertyMetadata(true, "Jump Tag", "Tags", "The tag an entity must carry to jump.")]
        public Reference<Tag> JumpTag { get; set; }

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

        #region Production invoices
        /// <summary>
        /// Invoices for the costs, one per payer (entity costs to the payer, commander costs to the
        /// payer's commander, or the payer itself when it is one), added to the list when every
        /// payer's store holds what its invoice asks; nothing is paid. NotEnoughInventory, and no
        /// invoice, when one falls short.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ProductionEnqueueResult BorrowInvoices(Core.Entities.Entity<Sim> payer, Core.Collections.Collection<InventoryCostData> costs, Core.Collections.Collection<InventoryInvoice<Sim>> invoices)
        {
            if (costs.Count == 0)
            {
                return ProductionEnqueueResult.Success;
            }

            Core.Entities.Entity<Sim> commander = payer.Has<Commander<Sim>>() ? payer : CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(payer);
            var borrowed = new Core.Collections.Collection<InventoryInvoice<Sim>>();
            InventoryInvoice<Sim>.CreateInvoices(payer, commander, costs, borrowed);
            foreach (InventoryInvoice<Sim> invoice in borrowed)
            {
                foreach (InventoryCostData cost in invoice.Costs)
                {
                    Inventory inventory = StoreHelper<Sim>.GetInventoryForEntity(invoice.Recipient, cost.Inventory);
                    if (inventory == null || inventory.CurrentAmount < cost.Amount)
                    {
                        InventoryInvoice<Sim>.Release(borrowed);
                        return ProductionEnqueueResult.NotEnoughInventory;
                    }
                }
            }

            foreach (InventoryInvoice<Sim> invoice in borrowed)
            {
                invoices.Add(invoice);
            }
            return ProductionEnqueueResult.Success;
        }

        /// <summary>
        /// Lets borrowed invoices go unpaid.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CancelInvoices(Core.Collections.Collection<InventoryInvoice<Sim>> invoices)
        {
            InventoryInvoice<Sim>.Release(invoices);
        }

        /// <summary>
        /// Borrows the invoices for the costs and pays them from the payers' stores; the paid
        /// invoices are added to the list. Nothing is taken when a payer falls short.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ProductionEnqueueResult EnqueueProductionInvoices(Core.Entities.Entity<Sim> payer, Core.Collections.Collection<InventoryCostData> costs, Core.Collections.Collection<InventoryInvoice<Sim>> invoices)
        {
            int firstNew = invoices.Count;
            ProductionEnqueueResult result = BorrowInvoices(payer, costs, invoices);
            if (result != ProductionEnqueueResult.Success)
            {
                return result;
            }

            for (int i = firstNew; i < invoices.Count; ++i)
            {
                foreach (InventoryCostData cost in invoices[i].Costs)
                {
                    StoreHelper<Sim>.GetInventoryForEntity(invoices[i].Recipient, cost.Inventory).RemoveAmount(cost.Amount);
                }
            }
            return ProductionEnqueueResult.Success;
        }

        /// <summary>
        /// Gives what the invoices paid back to their payers' stores.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RefundInvoices(Core.Collections.Collection<InventoryInvoice<Sim>> invoices)
        {
            foreach (InventoryInvoice<Sim> invoice in invoices)
            {
                foreach (InventoryCostData cost in invoice.Costs)
                {
                    StoreHelper<Sim>.GetInventoryForEntity(invoice.Recipient, cost.Inventory)?.AddAmount(cost.Amount);
                }
            }
        }

        /// <summary>
        /// Moves the last count invoices of the original list to the other list.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void GetInvoicesFromLastCoupleInvoices(int count, Core.Collections.Collection<InventoryInvoice<Sim>> originalInvoices, Core.Collections.Collection<InventoryInvoice<Sim>> invoices)
        {
            int first = System.Math.Max(originalInvoices.Count - count, 0);
            for (int i = first; i < originalInvoices.Count; ++i)
            {
                invoices.Add(originalInvoices[i]);
            }
            while (originalInvoices.Count > first)
            {
                originalInvoices.RemoveLast();
            }
        }
        #endregion
    }
}
