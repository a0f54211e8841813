using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Carbon.Core.Collections;
using Carbon.Core.MP;
using Carbon.Core.Threading.Lightweight;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed partial class Sim
    {
        /// <summary>
        /// The running simulation that SimController creates for a session: it builds the entity
        /// process with its initializers and processors, and each tick executes the frame's commands
        /// and then the processors in list order.
        /// </summary>
        public sealed partial class Simulation : SimulationBase
        {
            private readonly SimulationBaseSettings mSessionSettings;

            private Collection<Processor<Sim, SimCreationPayload>> mProcessors;

            /// <summary>
            /// Keeps the session settings and creates the command path the controller takes over;
            /// the session, profiler hooks, co-task registry and watchdog are not used so far.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public Simulation(ISession session, SimulationBaseSettings sessionSettings, ProfilerHooks profilerHooks, ICoTaskRegistry coTaskRegistry, ManualResetEvent waitWatchdog)
            {
                mSessionSettings = sessionSettings;
                CreateCommandPath();
            }

            /// <summary>
            /// Builds the entity process, then the simulation's own set-up. The initializers are
            /// keyed by the blueprint element they read (a placed building's base state by its
            /// construction attributes); the processors run in this order every
            /// tick: bookkeeping (tags, suspension, registries, timers), commanders, teams, the
            /// match and relations, the level's script, the AI's maps, groups (and their behaviour), tasks (and the infrastructure manager's), build orders and behaviour trees, objectives,
            /// cutscenes and notifications, the entities' buffs, orders and the abilities they cast,
            /// action collections, modes and goals, their movement (groups ordered to a point arranged
            /// in formation, move orders, then movement states along paths, spline followers along
            /// their splines and avoidance, then the moves applied, then jumps), activation groups, production,
            /// construction (requests queued and paid, then sites built), tech trees and tiers, population (commanders' units counted), stores,
            /// harvesting (between nodes and drop-offs),
            /// the power grid's providers and cells and trickles, attachments, hosts, displacement
            /// and its hits, the map's hold on movers (blocked cells and bounds, stuck movers,
            /// heights), collisions and spreading, grid modifiers and adjacency, trigger volumes and
            /// power-ups, camouflage, sight, fog of war and its snapshots, awareness, the commanders'
            /// target collections, targeting,
            /// weapons and projectiles, hits, deaths (kills, death actions and rewards), aggro,
            /// repulsion, activation and capture points, reporting (entities, resources), campaign checkpoints, then
            /// the despawns
            /// batched during the frame last. They are told that the simulation is
            /// initialized once the deferred context has bound their services
            /// (InitializeProcessors).
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void SetUp()
            {
                // The relation look-ups find a weapon's owner once the simulation's relation
                // helper has bound it.
                RuntimeHelpers.RunClassConstructor(typeof(SimEntityRelationHelper).TypeHandle);
                var requirementValidator = (SimRequirementValidator)mContext.Get<RequirementValidator<Sim>>();
                var initializers = new Dictionary<Type, List<EntityInitializer<Sim>>>
                {
                    { typeof(AbilityCollectionAttributes), new List<EntityInitializer<Sim>> { AbilityCollectionInitializer.CreateInitializer(this) } },
                    { typeof(AbilityOrdersAttributes), new List<EntityInitializer<Sim>> { AbilityOrdersInitializer.Initializer } },
                    { typeof(AdjacencyAttributes), new List<EntityInitializer<Sim>> { AdjacencyInitializer.CreateInitializer(this) } },
                    { typeof(AggroAttributes), new List<EntityInitializer<Sim>> { AggroInitializer.Initializer } },
                    { typeof(AggroReactionAttributes), new List<EntityInitializer<Sim>> { AggroReactionInitializer.Initializer } },
                    { typeof(BehaviourTree.AIBehaviourTreeAttributes), new List<EntityInitializer<Sim>> { BehaviourTreeInitializer.Initializer } },
                    { typeof(ArmorAttributes), new List<EntityInitializer<Sim>> { ArmorInitializer.Initializer } },
                    { typeof(CapturableAttributes), new List<EntityInitializer<Sim>> { CapturableInitializer.CreateInitializer(this, requirementValidator) } },
                    { typeof(DropOffAttributes), new List<EntityInitializer<Sim>> { DropOffInitializer.CreateInitializer(this) } },
                    { typeof(CommanderAttributes), new List<EntityInitializer<Sim>> { CommanderInitializer<Sim>.Create(this), CommanderRelationInitializer<Sim>.Initializer } },
                    { typeof(BuffableAttributes), new List<EntityInitializer<Sim>> { BuffableInitializer<Sim>.CreateInitializer(this, AttributeDB, true) } },
                    { typeof(CamouflageProviderAttributes), new List<EntityInitializer<Sim>> { CamouflageProviderInitializer.Initializer } },
                    { typeof(ConstructionAttributes), new List<EntityInitializer<Sim>> { PlacementInitializer.Initializer } },
                    { typeof(ConstructorAttributes), new List<EntityInitializer<Sim>> { ConstructorAttributesInitializer.CreateInitializer() } },
                    { typeof(InteractionAttributes), new List<EntityInitializer<Sim>> { InteractionInitializer.CreateInitializer(this) } },
                    { typeof(InventoryLoadoutAttributes), new List<EntityInitializer<Sim>> { StoreInitializer<Sim>.CreateInitializer(this) } },
                    { typeof(MoverAttributes), new List<EntityInitializer<Sim>> { MoverInitializer.CreateInitializer(this) } },
                    { typeof(PathfindingAttributes), new List<EntityInitializer<Sim>> { PathfindingInitializer.Initializer } },
                    { typeof(RTSCollisionAttributes), new List<EntityInitializer<Sim>> { RTSCollisionInitializer.Initializer } },
                    { typeof(EntityActivationAttributes), new List<EntityInitializer<Sim>> { EntityActivationInitializer.CreateInitializer(this) } },
                    { typeof(EntityModeAttributes), new List<EntityInitializer<Sim>> { EntityModeInitializer.Initializer } },
                    { typeof(FogOfWarAttributes), new List<EntityInitializer<Sim>> { FogOfWarInitializer.CreateInitializer(this) } },
                    { typeof(GridConnectivityModifierAttributes), new List<EntityInitializer<Sim>> { GridConnectivityModifierInitializer.CreateInitializer(this) } },
                    { typeof(PowerGridProviderAttributes), new List<EntityInitializer<Sim>> { PowerGridProviderInitializer.CreateInitializer(this) } },
                    { typeof(GarrisonAttributes), new List<EntityInitializer<Sim>> { GarrisonInitializer.CreateInitializer(this) } },
                    { typeof(HarvesterAttributes), new List<EntityInitializer<Sim>> { HarvesterInitializer.CreateInitializer(this) } },
                    { typeof(ProductionLoadoutAttributes), new List<EntityInitializer<Sim>> { ProductionInitializer.CreateInitializer(this) } },
                    { typeof(PopulationAttributes), new List<EntityInitializer<Sim>> { PopulationInitializer.CreateInitializer(this) } },
                    { typeof(ProgressionAttributes), new List<EntityInitializer<Sim>> { ProgressionInitializer.CreateInitializer(this) } },
                    { typeof(ResourceNodeAttributes), new List<EntityInitializer<Sim>> { ResourceNodeInitializer.CreateInitializer(this) } },
                    { typeof(TierTechAttributes), new List<EntityInitializer<Sim>> { TierTechInitializer.Initializer } },
                    { typeof(SplineFollowingAttributes), new List<EntityInitializer<Sim>> { SplineFollowingInitializer.CreateInitializer(this) } },
                    // The shape initializer takes the simulation's RNG when an entity is made:
                    // the RNG is made after the registry (SimEntityProcess.SetUp).
                    { typeof(ShapeAttributes), new List<EntityInitializer<Sim>> { (entity, attributes, blueprint) => ShapeInitializer.Create(SimRNG)(entity, attributes, blueprint) } },
                    { typeof(HeightAttributes), new List<EntityInitializer<Sim>> { (entity, attributes, blueprint) => entity.AddComponent(HeightComponent.Reserve((HeightAttributes)attributes)) } },
                    { typeof(SightAttributes), new List<EntityInitializer<Sim>> { SightInitializer.Initializer } },
                    { typeof(TargetingAttributes), new List<EntityInitializer<Sim>> { TargetingInitializer.CreateInitializer(this) } },
                    { typeof(TagsAttributes), new List<EntityInitializer<Sim>> { TagsComponentInitializer<Sim>.Initializer } },
                    { typeof(TrickleAttributesCollection), new List<EntityInitializer<Sim>> { TrickleInitializer.CreateInitializer(this) } },
                    { typeof(TriggerVolumesAttributes), new List<EntityInitializer<Sim>> { TriggerVolumeInitializer.CreateInitializer(this, requirementValidator) } },
                    { typeof(VerticalParabolicAttributes), new List<EntityInitializer<Sim>> { VerticalParabolicInitializer.Initializer } },
                    { typeof(WeaponAttributes), new List<EntityInitializer<Sim>> { WeaponInitializer.CreateInitializer(this) } },
                    { typeof(WeaponEntityArrayAttributes), new List<EntityInitializer<Sim>> { WeaponEntityArrayInitializer.CreateInitializer(this, mProfiler) } },
                };
                mProcessors = new Collection<Processor<Sim, SimCreationPayload>>();
                mProcessors.Add(new TagsProcessor());
                mProcessors.Add(new SuspendedProcessor());
                mProcessors.Add(new EntityRegistryProcessor());
                mProcessors.Add(new TimerProcessor());
                mProcessors.Add(new CommanderProcessor());
                mProcessors.Add(new TeamProcessor());
                mProcessors.Add(new MatchProcessor());
                mProcessors.Add(new CommanderRelationProcessor());
                mProcessors.Add(new SimScriptProcessor());
                mProcessors.Add(new HeatMapProcessor());
                mProcessors.Add(new InfluenceMapProcessor());
                mProcessors.Add(new AIGroupProcessor());
                mProcessors.Add(new GroupBehaviorProcessor());
                mProcessors.Add(new AITacticalProcessor());
                mProcessors.Add(new TaskManagerProcessor());
                mProcessors.Add(new TaskProcessor());
                mProcessors.Add(new InfrastructureManagerProcessor());
                mProcessors.Add(new AIHarvestingProcessor());
                mProcessors.Add(new AIInfrastructureProcessor());
                mProcessors.Add(new BehaviourTreeProcessor());
                mProcessors.Add(new ObjectivesProcessor());
                mProcessors.Add(new NISProcessor());
                mProcessors.Add(new NotificationProcessor());
                mProcessors.Add(new BuffableProcessor());
                mProcessors.Add(new AbilityOrdersProcessor());
                mProcessors.Add(new AbilitiesProcessor());
                mProcessors.Add(new ActionCollectionProcessor());
                mProcessors.Add(new EntityModeProcessor());
                mProcessors.Add(new GoalsProcessor());
                mProcessors.Add(new FormationProcessor());
                mProcessors.Add(new MoveOrderPayloadProcessor());
                mProcessors.Add(new MovementStateProcessor());
                mProcessors.Add(new SplineFollowingProcessor());
                mProcessors.Add(new AvoidanceProcessor());
                mProcessors.Add(new MovementDeltaProcessor());
                mProcessors.Add(new JumpProcessor());
                mProcessors.Add(new ActivationGroupProcessor());
                mProcessors.Add(new ProductionProcessor());
                mProcessors.Add(new ConstructionQueueProcessor());
                mProcessors.Add(new UnderConstructionProcessor());
                mProcessors.Add(new TechTreeProcessor());
                mProcessors.Add(new TierTechProcessor());
                mProcessors.Add(new PopulationProcessor());
                mProcessors.Add(new StoreProcessor());
                mProcessors.Add(new HarvestProcessor());
                mProcessors.Add(new PowerGridProviderProcessor());
                mProcessors.Add(new PowerGridProcessor());
                mProcessors.Add(new TrickleProcessor());
                mProcessors.Add(new AttachmentProcessor());
                mProcessors.Add(new HostProcessor());
                mProcessors.Add(new DisplacementMovementProcessor());
                mProcessors.Add(new DisplacementCollisionProcessor());
                mProcessors.Add(new RTSMapCollisionProcessor());
                mProcessors.Add(new RTSBehaviorProcessor());
                mProcessors.Add(new RTSHeightProcessor());
                mProcessors.Add(new RTSCollisionResolutionProcessor());
                mProcessors.Add(new SpreadingProcessor());
                mProcessors.Add(new GridConnectivityModifierProcessor());
                mProcessors.Add(new AdjacencyProcessor());
                mProcessors.Add(new TriggerVolumeProcessor());
                mProcessors.Add(new PowerUpProcessor());
                mProcessors.Add(new CamouflageProcessor(mContext.Get<RequirementValidator<Sim>>()));
                mProcessors.Add(new SightProcessor());
                mProcessors.Add(new FogOfWarProcessor());
                mProcessors.Add(new SnapshotCollectionProcessor());
                mProcessors.Add(new AwarenessProcessor());
                mProcessors.Add(new TargetPartitionProcessor(requirementValidator, mContext.Get<EntityProximityService>()));
                mProcessors.Add(new TargetingStateMachineProcessor());
                mProcessors.Add(new WeaponsProcessor());
                mProcessors.Add(new ProjectilesProcessor());
                mProcessors.Add(new HitProcessor());
                mProcessors.Add(new VitalsProcessor());
                mProcessors.Add(new EntityLifetimeProcessor());
                mProcessors.Add(new AggroReactionProcessor());
                mProcessors.Add(new AggroProcessor());
                mProcessors.Add(new RepulsorProcessor());
                mProcessors.Add(new EntityActivationProcessor());
                mProcessors.Add(new CapturableProcessor());
                mProcessors.Add(new EntityTrackerReporterProcessor());
                mProcessors.Add(new ResourceReporterProcessor());
                mProcessors.Add(new GameStatsProcessor());
                mProcessors.Add(new SaveLoad.SaveLoadProcessor());
                mProcessors.Add(new DespawnProcessor());

                SetUp(mSessionSettings.MaxEntities, mSessionSettings.MaxComponentsPerEntity, initializers, mProcessors);
                SetUp(initializers, mProcessors);
            }

            /// <summary>
            /// Tells every processor, in list order, that the simulation is initialized. Processors
            /// read their bound services here, so this runs after the deferred context has bound
            /// and set them up, and before the game starts.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void InitializeProcessors()
            {
                for (int i = 0; i < mProcessors.Count; ++i)
                {
                    mProcessors[i].OnInitialize(this);
                }
            }

            /// <summary>
            /// Every processor is told of the shutdown before the entity process tears them down.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void TearDown()
            {
                if (mProcessors != null)
                {
                    for (int i = 0; i < mProcessors.Count; ++i)
                    {
                        mProcessors[i].OnShutdown(this);
                    }
                    mProcessors = null;
                }

                base.TearDown();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            protected override void Tick(SimFrameNumber frameNumber, IConsistencyRecord consistencyRecord, Collection<SimCommandBase> commands)
            {
                for (int i = 0; i < commands.Count; ++i)
                {
                    commands[i].Execute(this);
                }

                ExecuteProcessors(consistencyRecord);
                SimHead = frameNumber + 1;
            }
        }
    }
}
