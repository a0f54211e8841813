using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The AI commander's build queue: the infrastructure tasks of its board that wait for a
    /// producer or builder (brought up to date each frame by the infrastructure processor), and how
    /// many it keeps at once.
    /// </summary>
    public sealed class BuildQueueComponent
    {
        public readonly Collection<TaskBase> BuildQueue = new Collection<TaskBase>();

        public int BuildQueueCapacity = 1;

        private bool mIsUpToDate;

        /// <summary>
        /// The queue holds the tasks its board waits with, as they stand this frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Refresh(TaskBoardComponent taskBoardComponent)
        {
            BuildQueue.Clear();
            for (int i = 0; i < taskBoardComponent.Queues.Count; ++i)
            {
                Collection<TaskBase> tasks = taskBoardComponent.Queues[i].Tasks;
                for (int t = 0; t < tasks.Count; ++t)
                {
                    if ((tasks[t] is ArmyProductionTask || tasks[t] is ConstructionTask) && tasks[t].Pending)
                    {
                        BuildQueue.Add(tasks[t]);
                    }
                }
            }
            mIsUpToDate = true;
        }

        /// <summary>
        /// The queue was brought up to date this frame: every task it holds is in it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AllBuildQueueItemsAddedThisOngoingFrame()
        {
            return mIsUpToDate;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool BuildQueueHasSpace(int capacity)
        {
            return BuildQueue.Count < capacity;
        }
    }

    /// <summary>
    /// What the build order reads of the commander while its rules are evaluated: a copy of its
    /// resources, its task board and its counts.
    /// </summary>
    public readonly struct BuildOrderContext
    {
        public readonly Collection<int> Resources;
        public readonly TaskBoardComponent TaskBoard;
        public readonly PlayerCommanderComponent.CommanderAttributes CommanderAttributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BuildOrderContext(Collection<int> resources, TaskBoardComponent taskBoard, PlayerCommanderComponent.CommanderAttributes commanderAttributes)
        {
            Resources = resources;
            TaskBoard = taskBoard;
            CommanderAttributes = commanderAttributes;
        }
    }

    /// <summary>
    /// The build order's rules: which rules are due, and the overflow rules (rules whose building
    /// produces beyond the unit cap).
    /// </summary>
    public static class SimBuildOrderHelper
    {
        /// <summary>
        /// Each rule whose time has come (its timer run down; it is then set to the interval), whose
        /// ability one of the production entities can use, and whose build the army size allows,
        /// is a build action.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CalculateBuildActions(
            Collection<Entity<Sim>> productionEntities,
            Collection<AIBuildRule> rules,
            Real intervalBetweenBuildRules,
            int maxMiningTier,
            int maxArmySize,
            int ownedCount,
            BuildOrderContext context,
            System.Action<AIBuildRule, int> onBuildAction)
        {
            for (int i = 0; i < rules.Count; ++i)
            {
                AIBuildRule rule = rules[i];
                if (rule?.Ability == null)
                {
                    continue;
                }
                if (rule.RecalockSchedularTimer > Real.Zero)
                {
                    continue;
                }
                if (maxArmySize > 0 && ownedCount >= maxArmySize)
                {
                    continue;
                }
                Entity<Sim> producer = Entity<Sim>.None;
                for (int e = 0; e < productionEntities.Count && !producer.IsValid; ++e)
                {
                    if (rule.Ability.CanInvoke(productionEntities[e]))
                    {
                        producer = productionEntities[e];
                    }
                }
                if (!producer.IsValid || !CanPay(rule.Ability, producer))
                {
                    continue;
                }
                rule.RecalockSchedularTimer = intervalBetweenBuildRules;
                onBuildAction(rule, i);
            }
        }

        /// <summary>
        /// The store can pay for what the ability produces: each production cost's inventory (the
        /// producer's commander's, or the producer's own) holds its amount. An ability that
        /// produces nothing costs nothing here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CanPay(AbilityAttributes ability, Entity<Sim> producer)
        {
            var produce = ability.OnCastActions?.Value as ProduceEntityActionProvider;
            ProductionAttributes production = produce?.BlueprintToProduce?.Value?.FindElement<ProductionAttributes>();
            if (production?.InventoryCosts == null)
            {
                return true;
            }
            Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(producer);
            for (int i = 0; i < production.InventoryCosts.Count; ++i)
            {
                InventoryCost cost = production.InventoryCosts[i];
                Entity<Sim> payer = cost.Recipient == CostRecipient.Commander ? commander : producer;
                Inventory inventory = payer.IsValid ? StoreHelper<Sim>.GetInventoryForEntity(payer, cost.Inventory) : null;
                if (inventory == null || inventory.CurrentAmount < cost.Amount)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Counts down the rules' timers by the frame's time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TickBuildRules(Collection<AIBuildRule> rules, Real elapsed)
        {
            for (int i = 0; i < rules.Count; ++i)
            {
                if (rules[i] != null && rules[i].RecalockSchedularTimer > Real.Zero)
                {
                    rules[i].RecalockSchedularTimer = Real.Max(Real.Zero, rules[i].RecalockSchedularTimer - elapsed);
                }
            }
        }

        /// <summary>
        /// Marks the rules whose ability produces at a building the board already holds a task for
        /// as overflow rules.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FindOverflowBuildingFlags(Entity<Sim> playerEntity, TaskBoardComponent taskBoardComponent, Collection<AIBuildRule> rules)
        {
            for (int i = 0; i < rules.Count; ++i)
            {
                AIBuildRule rule = rules[i];
                if (rule?.Ability == null)
                {
                    continue;
                }
                rule.bIsOverflowBuildRule = taskBoardComponent.HasTask<TaskBase>(t => t.Ability == rule.Ability, t => t.Pending);
            }
        }

        /// <summary>
        /// The board has room for the rule's task: no task for its ability waits there.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckForBuildSchedulerAvailableSpaceForBuildRule(Entity<Sim> playerEntity, int index, Collection<AIBuildRule> rules)
        {
            if (index < 0 || index >= rules.Count || rules[index]?.Ability == null || !playerEntity.IsValid)
            {
                return false;
            }
            TaskBoardComponent board = playerEntity.GetComponent<TaskBoardComponent>();
            AbilityAttributes ability = rules[index].Ability;
            return board == null || !board.HasTask<TaskBase>(t => t.Ability == ability, t => t.Pending);
        }
    }

    /// <summary>
    /// The player's side of a commander as the AI infrastructure reads it: the commander, its
    /// index, what it owns and the types it may make.
    /// </summary>
    public sealed class PlayerCommanderComponent
    {
        public readonly CommanderInfo Info = new CommanderInfo();

        public bool IsAddBuildingToTypeCollectionDeferred;

        /// <summary>
        /// The unit types and building types the commander may make.
        /// </summary>
        public readonly Collection<UnitTypeAttributes> AcceptedUnitTypes = new Collection<UnitTypeAttributes>();
        public readonly Collection<BuildingTypeAttributes> AcceptedBuildingTypes = new Collection<BuildingTypeAttributes>();

        /// <summary>
        /// The player index is this commander's.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsCommanders(int playerIndex)
        {
            return playerIndex == Info.Index;
        }

        /// <summary>
        /// The building counts among the commander's owned types.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddBuildingToTypes(Entity<Sim> building)
        {
            Info.Attributes.OwnedTypes.Buildings.TryAdd(building);
        }

        public sealed class CommanderInfo
        {
            public Entity<Sim> Commander;
            public int Index;
            public CommanderAttributes Attributes = new CommanderAttributes();
        }

        public sealed class CommanderAttributes
        {
            public OwnedTypeCollection OwnedTypes = new OwnedTypeCollection();
            public bool IsUnitProductionEnabled;
        }
    }

    /// <summary>
    /// The entities a commander owns, by kind.
    /// </summary>
    public sealed class OwnedTypeCollection
    {
        public readonly Collection<Entity<Sim>> Buildings = new Collection<Entity<Sim>>();
        public readonly Collection<Entity<Sim>> Units = new Collection<Entity<Sim>>();
        private readonly System.Collections.Generic.Dictionary<(int, int, TypesKind), OwnedTypeContainer> mContainers = new System.Collections.Generic.Dictionary<(int, int, TypesKind), OwnedTypeContainer>();
        private readonly GenericOwnedTypeContainer mStructures = new GenericOwnedTypeContainer();

        public int Count => Buildings.Count + Units.Count;

        /// <summary>
        /// Adds up the resources of every owned type, slot by slot, into the resources.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TallyLocalOwnedTypesKind(System.Func<OwnedType, int, int> resourceOf, Collection<int> resources)
        {
            foreach (OwnedTypeContainer container in mContainers.Values)
            {
                for (int t = 0; t < container.Types.Count; ++t)
                {
                    for (int i = 0; i < resources.Count && i < container.Types[t].Resources.Count; ++i)
                    {
                        resources[i] += resourceOf(container.Types[t], i);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GenericOwnedTypeContainer GetGenericContainerOfKind<TKind>()
        {
            return mStructures;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsContainerInitialized(int tag, int owner)
        {
            return mContainers.ContainsKey((tag, owner, TypesKind.Building)) || mContainers.ContainsKey((tag, owner, TypesKind.Unit)) || mContainers.ContainsKey((tag, owner, TypesKind.Doodad));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OwnedTypeContainer GetContainer(int tag, int owner)
        {
            var all = new OwnedTypeContainer();
            foreach (TypesKind kind in new[] { TypesKind.Building, TypesKind.Unit, TypesKind.Doodad })
            {
                if (mContainers.TryGetValue((tag, owner, kind), out OwnedTypeContainer container))
                {
                    all.Types.AddRange(container.Types);
                }
            }
            return all;
        }

        public OwnedTypeContainer GetBuildingContainer(int tag, int owner) => Get(tag, owner, TypesKind.Building);

        public OwnedTypeContainer GetUnitContainer(int tag, int owner) => Get(tag, owner, TypesKind.Unit);

        public OwnedTypeContainer GetDoodadContainer(int tag, int owner) => Get(tag, owner, TypesKind.Doodad);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private OwnedTypeContainer Get(int tag, int owner, TypesKind kind)
        {
            if (!mContainers.TryGetValue((tag, owner, kind), out OwnedTypeContainer container))
            {
                container = new OwnedTypeContainer();
                mContainers.Add((tag, owner, kind), container);
                if (kind == TypesKind.Building)
                {
                    mStructures.Containers.Add(container);
                }
            }
            return container;
        }
    }

    /// <summary>
    /// The AI commander's current army tier.
    /// </summary>
    public sealed class AICurrentTierComponent
    {
        public int CurrentTier;
    }

    /// <summary>
    /// The AI commander's scouting: whether it drives army production.
    /// </summary>
    public sealed class AIScoutComponent
    {
        public bool IsArmyProductionEnabled;
    }
}

namespace Carbon.Simulation
{
    /// <summary>
    /// A building as the AI infrastructure reads it: its entity, its commander's index, its owner,
    /// whether it is constructed and stands as an entity of its own (a ghost: this version places no
    /// separate placeholder), its tags, its unit data and its states.
    /// </summary>
    public sealed class BuildingComponent
    {
        public Entity<Sim> This;
        public int PlayerIndex;
        public int OwnerIndex;
        public bool IsConstructed;
        public bool IsGhost;
        public TagSet Tags = new TagSet();
        public UnitComponent Unit = new UnitComponent();
        public StateManagerCollection ThisStateManager = new StateManagerCollection();

        /// <summary>
        /// The view of a building entity: its commander's index and owner, constructed once it is
        /// Completed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static BuildingComponent Of(Entity<Sim> building)
        {
            Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(building);
            var view = new BuildingComponent
            {
                This = building,
                PlayerIndex = commander.IsValid ? commander.Id : 0,
                OwnerIndex = commander.IsValid ? commander.Id : 0,
                IsConstructed = building.GetComponent<EntityInitializationComponent<Sim>>()?.CurrentLifetimeStage == EntityLifetimeStage.Completed,
                IsGhost = true,
            };
            return view;
        }
    }

    /// <summary>
    /// A unit as the AI infrastructure reads it.
    /// </summary>
    public sealed class UnitComponent
    {
        public Entity<Sim> This;
        public int PlayerIndex;
        public Real Radius;
        public UnitTypeAttributes Attributes = new UnitTypeAttributes();
    }

    /// <summary>
    /// A mover's states as the AI infrastructure reads them.
    /// </summary>
    public sealed class MovableComponent
    {
        public StateManagerCollection ThisStateManager = new StateManagerCollection();
    }

    /// <summary>
    /// The state managers of an entity: each holds states by type.
    /// </summary>
    public sealed class StateManagerCollection
    {
        public readonly Collection<StateManager> Managers = new Collection<StateManager>();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ForEach<TContext>(TContext context, System.Action<TContext, StateManager> action)
        {
            for (int i = 0; i < Managers.Count; ++i)
            {
                action(context, Managers[i]);
            }
        }

        /// <summary>
        /// Runs the action on the first state of the type any manager holds, with the commander and
        /// its anchors.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryGet<TState>(int key, (Entity<Sim> commanderEntity, Collection<Entity<Sim>> anchorEntities) context, System.Action<(Entity<Sim> commanderEntity, Collection<Entity<Sim>> anchorEntities), int, TState> action) where TState : class
        {
            for (int i = 0; i < Managers.Count; ++i)
            {
                if (Managers[i].TryGet(key, context, action))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public sealed class StateManager
    {
        public readonly Collection<object> States = new Collection<object>();

        /// <summary>
        /// Runs the action on the first state of the type the manager holds, with the anchors.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryGet<TState>(int key, Collection<Entity<Sim>> anchorEntities, System.Action<Collection<Entity<Sim>>, int, TState> action) where TState : class
        {
            return TryGet<TState, Collection<Entity<Sim>>>(key, anchorEntities, action);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryGet<TState, TContext>(int key, TContext context, System.Action<TContext, int, TState> action) where TState : class
        {
            for (int i = 0; i < States.Count; ++i)
            {
                if (States[i] is TState state)
                {
                    action(context, key, state);
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// A building's or mover's states the anchors are taken from: its place while static, grounded
    /// or roosted (the building it roosts at).
    /// </summary>
    public sealed class StaticState<TEntity> where TEntity : EntityType
    {
        public Entity<TEntity> Embryo;
    }

    public sealed class GroundedState<TEntity> where TEntity : EntityType
    {
        public Entity<TEntity> Embryo;
    }

    public sealed class RoostedState<TEntity> where TEntity : EntityType
    {
        public Entity<TEntity> BuildingEntity;
    }

    /// <summary>
    /// A set of tags.
    /// </summary>
    public sealed class TagSet
    {
        public readonly Collection<Tag> Items = new Collection<Tag>();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool Has(Tag tag)
        {
            return Items.Contains(tag);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool HasAny<TContext>(TContext context, System.Func<Tag, TContext, bool> predicate)
        {
            for (int i = 0; i < Items.Count; ++i)
            {
                if (predicate(Items[i], context))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// A unit type as the AI's army production reads it: whether it builds, the ability that makes
    /// it, its tags, its blueprint and its cost.
    /// </summary>
    public sealed class UnitTypeAttributes
    {
        public bool CanBuild;
        public bool IsOperableBuilder;
        public AbilityAttributes BuildAbility;
        public TagsAttributes Tags;
        public MobileTypeAttributes Mobile = new MobileTypeAttributes();
        public BuildCostAttributes BuildCost = new BuildCostAttributes();
    }

    public sealed class MobileTypeAttributes
    {
        public EntityBlueprint Embryo;
    }

    /// <summary>
    /// A building type as the AI's army production reads it.
    /// </summary>
    public sealed class BuildingTypeAttributes
    {
        public bool CanEnqueue;
        public AbilityAttributes BuildAbility;
        public TagsAttributes Tags;
        public EntityBlueprint Embryo;
        public BuildCostAttributes BuildCost = new BuildCostAttributes();
        public int NumberProductionSlots;
    }

    /// <summary>
    /// A type's cost by resource slot (four).
    /// </summary>
    public sealed class BuildCostAttributes
    {
        public readonly Collection<int> Amount = new Collection<int>(4);
    }

    /// <summary>
    /// The population a type of each movement state takes.
    /// </summary>
    public sealed class TeamedMovableStateData : EntityBlueprintElement
    {
        public int PopulationCost;
    }

    public sealed class MovableStateData : EntityBlueprintElement
    {
        public int PopulationCost;
    }

    public sealed class GroundedStateData : EntityBlueprintElement
    {
        public int PopulationCost;
    }

    public sealed class ShipStateData : EntityBlueprintElement
    {
        public int PopulationCost;
    }

    public sealed class StaticStateData : EntityBlueprintElement
    {
        public int PopulationCost;
    }

    /// <summary>
    /// The AI commander's population and its free resources, by kind.
    /// </summary>
    public sealed class AIPopulationComponent
    {
        public int Population;
        public int PopulationCap;
    }

    public sealed class AIResourceComponent
    {
        public int Currency;
        public int Energy;
        public int Resources;
    }

    /// <summary>
    /// The unit cap the build order keeps its overflow producers under.
    /// </summary>
    public static class GlobalConstants
    {
        public const int kPrimaryUnitCap = 200;
    }

    /// <summary>
    /// The player entity of an entity: its commander.
    /// </summary>
    public static class SimUtils
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Entity<Sim> GetPlayerEntityEntity(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            if (!entity.IsValid)
            {
                return Entity<Sim>.None;
            }
            return entity.HasComponent<Commander<Sim>>() ? entity : CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Entity<Sim> GetPlayerEntityEntity(Entity<Sim> entity, int playerIndex)
        {
            Entity<Sim> commander = GetPlayerEntityEntity(entity, (EntityProcess<Sim, SimCreationPayload>)null);
            return commander.IsValid && commander.Id == playerIndex ? commander : Entity<Sim>.None;
        }
    }

    /// <summary>
    /// An entity's player index: its commander's.
    /// </summary>
    public sealed class PlayerIndexComponent
    {
        public PlayerIndex PlayerIndex;
    }

    /// <summary>
    /// Where a building of the AI is placed around its anchor, and the anchor.
    /// </summary>
    public sealed class BuildingTrackingComponent
    {
        public Entity<Sim> Anchor;
        public Real MinAnchorAngleOffset;
        public Real MaxAnchorAngleOffset;
        public Real ComputedAnchorAngleOffset;
    }

    /// <summary>
    /// The players whose death a building listens to.
    /// </summary>
    public sealed class PlayerDeathListenerComponent
    {
        public int[] Players = new int[0];
    }
}

namespace Carbon.Simulation
{
    using System.Collections.Generic;

    /// <summary>
    /// Checks of sizes the infrastructure processor makes before it runs: a mismatch stops it.
    /// </summary>
    public static class LayoutValidationExtensions
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static LayoutValidation ValidateEqual(this SimRequirementValidator validator, int expected, int actual)
        {
            return new LayoutValidation(0).ValidateEqual(expected, actual);
        }
    }

    public readonly struct LayoutValidation
    {
        private readonly int mMismatches;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public LayoutValidation(int mismatches)
        {
            mMismatches = mismatches;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public LayoutValidation ValidateEqual(int expected, int actual)
        {
            return new LayoutValidation(mMismatches + (expected == actual ? 0 : 1));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Assert()
        {
            if (mMismatches != 0)
            {
                throw new System.InvalidOperationException(mMismatches + " size checks failed.");
            }
        }
    }

    /// <summary>
    /// A count of entities, as the AI's army production reads the entity tracker.
    /// </summary>
    public readonly struct Distance
    {
        public static readonly Distance Zero = new Distance(0);

        public readonly int Value;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Distance(int value)
        {
            Value = value;
        }

        public static implicit operator Distance(int value) => new Distance(value);

        public static implicit operator int(Distance distance) => distance.Value;

        public static explicit operator Real(Distance distance) => new Real(distance.Value);
    }

    /// <summary>
    /// A commander's tracked entities, as the AI's army production reads them.
    /// </summary>
    public sealed class EntityTrackerInfoComponent
    {
        public EntityTrackerInfoCollection EntityTrackerInfoContainer = new EntityTrackerInfoCollection();
    }

    /// <summary>
    /// Places the AI's buildings.
    /// </summary>
    public static class AIHelper
    {
        /// <summary>
        /// The anchor stands out from where it is by the building's radius (along the map's X),
        /// at the nearest place the map allows.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ComputeBuildingPosition(Entity<Sim> anchorEntity, Real radius, Carbon.Core.Map.RTSGameMap rtsGameMap, GameAttributes gameAttributes)
        {
            PositionComponent position = anchorEntity.GetComponent<PositionComponent>();
            if (position == null)
            {
                return;
            }
            Vector2 placed = position.Position2 + new Vector2(radius, Real.Zero);
            position.Position2 = rtsGameMap != null ? rtsGameMap.FindClosestValidPosition(placed) : placed;
        }
    }

    /// <summary>
    /// The entity process as the world the AI's infrastructure names: its entities (queries and
    /// singletons) and its deferrals.
    /// </summary>
    public sealed class ProcessWorld<TEntity, TCreationPayload> where TEntity : EntityType where TCreationPayload : struct, IParentProvider<TEntity>
    {
        private readonly EntityProcess<TEntity, TCreationPayload> mEntityProcess;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ProcessWorld(EntityProcess<TEntity, TCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;
        }

        public WorldEntities<TEntity> Entities => new WorldEntities<TEntity>(mEntityProcess.EntitySystem);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Deferral CreateDeferral()
        {
            return new Deferral();
        }
    }

    public readonly struct WorldEntities<TEntity> where TEntity : EntityType
    {
        private readonly EntitySystem<TEntity> mEntitySystem;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public WorldEntities(EntitySystem<TEntity> entitySystem)
        {
            mEntitySystem = entitySystem;
        }

        public WorldEntities<TEntity> All => this;

        public WorldQuery<TEntity> Query => new WorldQuery<TEntity>(mEntitySystem, new Collection<System.Type>());

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public T GetSingleton<T>() where T : class, new()
        {
            return new T();
        }
    }

    /// <summary>
    /// A query of the entities that carry every included component.
    /// </summary>
    public sealed class WorldQuery<TEntity> where TEntity : EntityType
    {
        public readonly EntitySystem<TEntity> EntitySystem;
        public readonly Collection<System.Type> Included;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public WorldQuery(EntitySystem<TEntity> entitySystem, Collection<System.Type> included)
        {
            EntitySystem = entitySystem;
            Included = included;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public WorldQuery<TEntity> Include<TComponent>() where TComponent : class
        {
            Included.Add(typeof(TComponent));
            return this;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public WorldQuery<TEntity> Build()
        {
            return this;
        }

        /// <summary>
        /// The entity carries every included component.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool Matches(Entity<TEntity> entity)
        {
            if (!entity.IsValid)
            {
                return false;
            }
            for (int i = 0; i < Included.Count; ++i)
            {
                if (entity.GetComponentByType(Included[i]) == null)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// A probe finds the entities of its query that stand for an entity: the entity itself or
    /// its commander.
    /// </summary>
    public sealed class Probe
    {
        public readonly Collection<Entity<Sim>> Results = new Collection<Entity<Sim>>();

        private WorldQuery<Sim> mQuery;

        public static readonly ProbePool Pool = new ProbePool();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Probe Create()
        {
            return new Probe();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Probe Use(WorldQuery<Sim> query)
        {
            mQuery = query;
            return this;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Find(Entity<Sim> entity)
        {
            Results.Clear();
            if (mQuery == null || !entity.IsValid)
            {
                return;
            }
            if (mQuery.Matches(entity))
            {
                Results.Add(entity);
                return;
            }
            Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity);
            if (mQuery.Matches(commander))
            {
                Results.Add(commander);
            }
        }

        public sealed class ProbePool
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public PooledProbe Get(Probe probe)
            {
                return new PooledProbe(probe);
            }
        }

        public readonly struct PooledProbe : System.IDisposable
        {
            public readonly Probe Object;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public PooledProbe(Probe probe)
            {
                Object = probe;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void Dispose()
            {
                Object.Results.Clear();
            }
        }
    }

    /// <summary>
    /// A scope whose changes to the entities' type collections are applied at once or queued.
    /// </summary>
    public sealed class Deferral : System.IDisposable
    {
        public SimDeferral.Strategy Strategy = SimDeferral.Strategy.Immediate;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
        }
    }

    public static class SimDeferral
    {
        public enum Strategy
        {
            Immediate,
            Queue,
        }
    }

    /// <summary>
    /// The data of the game by kind, and the abilities' store: the abilities an ability depends on,
    /// by priority (this version's abilities depend on none).
    /// </summary>
    public sealed class AttributesManager
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public T GetAttributes<T>() where T : class, new()
        {
            return new T();
        }
    }

    public sealed class AbilityAttributesStore
    {
        private static readonly AbilityAttributes[] sNone = new AbilityAttributes[0];

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IList<AbilityAttributes> GetCachedDependenciesByPriority(AbilityAttributes ability)
        {
            return sNone;
        }
    }
}

namespace Carbon.Simulation
{
    using System.Collections.Generic;

    /// <summary>
    /// What an ability builds, as the AI's infrastructure reads it: the tags of the building and the
    /// target of the tasks that check it.
    /// </summary>
    public sealed class AbilityBuiltInfo
    {
        public TagSet Tags = new TagSet();
        public Entity<Sim> Target;
    }

    /// <summary>
    /// An entity's place when it was made.
    /// </summary>
    public sealed class AttachmentTrackingComponent
    {
        public PositionComponent Embryo;
    }

    /// <summary>
    /// The tech type of a roster tier (none: null).
    /// </summary>
    public readonly struct TierTechType
    {
        public readonly int Index;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TierTechType(int index)
        {
            Index = index;
        }

        public bool IsNull => Index == 0;
    }

    /// <summary>
    /// The kinds of owned types, the kind of the structures, a container of types and the number
    /// of tag owners.
    /// </summary>
    public enum TypesKind
    {
        Building,
        Unit,
        Doodad,
    }

    public sealed class StructureKind
    {
    }

    public interface IContainerType
    {
        void ForEach<TContext>(TContext context, System.Action<TContext, OwnedTypeEntities> action);
    }

    public static class TagsOwner
    {
        public const int TotalCount = 1;
    }

    /// <summary>
    /// A type a commander owns: its kind, its resources by slot, its entities.
    /// </summary>
    public sealed class OwnedType
    {
        public OwnedTypeValue Value = new OwnedTypeValue();
        public readonly Collection<int> Resources = new Collection<int>(4);
        public readonly OwnedTypeEntities Entities = new OwnedTypeEntities();
    }

    public sealed class OwnedTypeValue
    {
        public TypesKind Kind;
    }

    public sealed class OwnedTypeEntities
    {
        public readonly Collection<Entity<Sim>> Items = new Collection<Entity<Sim>>();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ForEach<TContext>(TContext context, System.Action<TContext, Entity<Sim>> action)
        {
            for (int i = 0; i < Items.Count; ++i)
            {
                action(context, Items[i]);
            }
        }
    }

    /// <summary>
    /// The owned types of one tag and owner.
    /// </summary>
    public sealed class OwnedTypeContainer : IContainerType
    {
        public readonly Collection<OwnedType> Types = new Collection<OwnedType>();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryAdd(OwnedType type)
        {
            return Types.TryAdd(type);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ForEach<TContext>(TContext context, int tag, int owner, System.Action<TContext, int, int, OwnedType> action)
        {
            for (int i = 0; i < Types.Count; ++i)
            {
                action(context, tag, owner, Types[i]);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ForEach<TContext>(TContext context, System.Action<TContext, OwnedTypeEntities> action)
        {
            for (int i = 0; i < Types.Count; ++i)
            {
                action(context, Types[i].Entities);
            }
        }
    }

    /// <summary>
    /// The owned type containers of one kind.
    /// </summary>
    public sealed class GenericOwnedTypeContainer
    {
        public readonly Collection<OwnedTypeContainer> Containers = new Collection<OwnedTypeContainer>();

        /// <summary>
        /// Runs the action on each container of the type until it returns true.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ForEachType<TType>(Entity<Sim> context, System.Func<Entity<Sim>, TType, bool> action) where TType : class
        {
            for (int i = 0; i < Containers.Count; ++i)
            {
                if (Containers[i] is TType type && action(context, type))
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// A commander's research: its techs by type.
    /// </summary>
    public sealed class ResearchComponent
    {
        public readonly TechValueMap Tech = new TechValueMap();
    }

    public sealed class TechTreeAttributesComponent
    {
    }

    public sealed class TechValueMap
    {
        public readonly Dictionary<int, TechValue> Values = new Dictionary<int, TechValue>();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryGet(int index, out TechValue value)
        {
            return Values.TryGetValue(index, out value);
        }
    }

    public interface IValuesAs<T>
    {
        TechValues Values { get; }
    }

    /// <summary>
    /// A researched tech: its tier and the types it brings.
    /// </summary>
    public sealed class TechValue : IValuesAs<TechAttributes>
    {
        public TechValues Values { get; } = new TechValues();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public T ValuesAs<T>() where T : class
        {
            return this as T;
        }
    }

    public sealed class TechValues
    {
        public int Tier;
        public readonly Collection<TechType> Types = new Collection<TechType>();
    }

    public sealed class TechType
    {
        public Entity<Sim> Source;
        public int Tag;
    }

    /// <summary>
    /// A player's index, and the player's entity handed to an action.
    /// </summary>
    public readonly struct PlayerIndex
    {
        public readonly Entity<Sim> Commander;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PlayerIndex(Entity<Sim> commander)
        {
            Commander = commander;
        }

        public static implicit operator int(PlayerIndex playerIndex) => playerIndex.Commander.Id;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GetEntity(System.Action<object, PlayerEntity> action)
        {
            if (Commander.IsValid)
            {
                action(null, new PlayerEntity(Commander));
            }
        }
    }

    public readonly struct PlayerEntity
    {
        public readonly Entity<Sim> Entity;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PlayerEntity(Entity<Sim> entity)
        {
            Entity = entity;
        }

        public PlayerWorld World => new PlayerWorld(Entity);

        public PlayerEntityID ID => new PlayerEntityID(Entity.Id);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public T GetComponent<T>() where T : class
        {
            return Entity.GetComponent<T>();
        }
    }

    public readonly struct PlayerWorld
    {
        public readonly object Context;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PlayerWorld(object context)
        {
            Context = context;
        }
    }

    public readonly struct PlayerEntityID
    {
        public readonly int Index;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PlayerEntityID(int index)
        {
            Index = index;
        }
    }

    /// <summary>
    /// A player's modifiers: those of a tech type are applied to it.
    /// </summary>
    public sealed class ModifiersComponent
    {
        public ModifierSet Modifiers = new ModifierSet();
    }

    public sealed class ModifierSet
    {
        public readonly ModifierList All = new ModifierList();
    }

    public struct ModifierArguments
    {
    }

    public sealed class ModifierList
    {
        public readonly Collection<object> Applied = new Collection<object>();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ApplyModifier(object modifierType, ModifierArguments arguments, object context, int index)
        {
            if (modifierType != null)
            {
                Applied.Add(modifierType);
            }
        }
    }

    /// <summary>
    /// A commander's town centre: its HQ.
    /// </summary>
    public static class UtilityGame
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Entity<Sim> TownCenter(Entity<Sim> commander, ProcessWorld<Sim, SimCreationPayload> world)
        {
            AIInfrastructureComponent infrastructure = commander.GetComponent<AIInfrastructureComponent>();
            return infrastructure != null ? infrastructure.HQEntity : Entity<Sim>.None;
        }
    }

    /// <summary>
    /// A town centre's roster: the techs of its tiers by type.
    /// </summary>
    public sealed class RosterComponent
    {
        public readonly RosterValues Values = new RosterValues();
    }

    public sealed class RosterValues
    {
        public readonly Dictionary<int, TechValue> Techs = new Dictionary<int, TechValue>();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryAdd(TierTechType type, TechValue value)
        {
            return Techs.TryAdd(type.Index, value);
        }
    }
}
