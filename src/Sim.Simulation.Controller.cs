using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Carbon.Core.Events;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed partial class Sim
    {
        /// <summary>
        /// What SimController reads and drives on the simulation: the frame head, the life-cycle
        /// calls, the state flags of the tick loop and the command path it takes over at set-up.
        /// </summary>
        public sealed partial class Simulation
        {
            private const int kCommandFramesToBuffer = 64;
            private const int kCommandChannels = 32;
            private const int kCommandBytesPerFrame = 4096;

            private ServiceContext mContext;

            /// <summary>
            /// The frame the simulation runs next; every frame before it has been simulated. The
            /// first frame is 1, as frame 0 means no frame (peers reject a frame 0 message).
            /// </summary>
            public SimFrameNumber SimHead { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; } = SimFrameNumber._1;

            public Real TicksPerSecond
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return mSessionSettings.TicksPerSecond; }
            }

            public bool HasExceptionHappened { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

            public bool ExceptionHappened
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { HasExceptionHappened = value; }
            }

            public bool IsSimulationOver { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

            public bool DesyncDetected { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

            public bool HasBrokenOff { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

            public string DesyncDump { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

            public GameOverRequest GameOverRequest { [MethodImpl(MethodImplOptions.NoInlining)] get; } = new GameOverRequest();

            public bool GameStarted { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

            public bool AllowPauseRequests { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

            public Entity<Sim> LocalCommander { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

            public int LocalCommanderNetworkHash
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return LocalCommander.EntityId; }
            }

            public IEventReceiver GameEventSystem
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return EventSystem; }
            }

            public SimCommandPool CommandPool { [MethodImpl(MethodImplOptions.NoInlining)] get; private set; }
            public SimCommandHandler TargetedCommandHandler { [MethodImpl(MethodImplOptions.NoInlining)] get; private set; }
            public IConsistencyRecordStore ConsistencyRecordStore { [MethodImpl(MethodImplOptions.NoInlining)] get; private set; }
            public IDebugMultiplayerInfoService DebugMPInfoService { [MethodImpl(MethodImplOptions.NoInlining)] get; private set; }
            public ReplayService ReplayService { [MethodImpl(MethodImplOptions.NoInlining)] get; private set; }
            public ISimCommandValidator CommandValidator { [MethodImpl(MethodImplOptions.NoInlining)] get; private set; }
            internal ICommandRouter CommandRouter { [MethodImpl(MethodImplOptions.NoInlining)] get; private set; }
            internal ISimCommandBuffer CommandBuffer { [MethodImpl(MethodImplOptions.NoInlining)] get; private set; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private void CreateCommandPath()
            {
                CommandPool = new SimCommandPool();
                TargetedCommandHandler = new SimCommandHandler(this);
                ConsistencyRecordStore = new ConsistencyRecordStore<SimpleConsistencyRecord, ConsistencyRecordBuilder<SimpleConsistencyRecord>>();
                DebugMPInfoService = new DebugMultiplayerInfoService();
                ReplayService = new ReplayService();
                CommandValidator = new SimSideCommandValidator(this);
                CommandRouter = new LocalCommandRouter(this);
                CommandBuffer = new SimCommandBuffer(kCommandFramesToBuffer, kCommandChannels, kCommandBytesPerFrame);
            }

            /// <summary>
            /// Sets the simulation up as a subsystem of its own context below the host's, so its
            /// services are bound from the host's and its event system is created. The processors
            /// join the deferred context below it, which is set up last, so they bind the host's
            /// services, the simulation's event system, the simulation itself and the services the
            /// simulation keeps for its processors (team map, heat maps, checkpoints); then they are
            /// initialized.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Initialize(ServiceContext hostContext)
            {
                mContext = new ServiceContext(hostContext);
                mContext.Use<EntityProcess<Sim, SimCreationPayload>>(this);
                mContext.Use<IEntityMaker<Sim, SimCreationPayload>>(this);
                mContext.Use(new TeamMap());
                mContext.Use(new ReporterService());
                mContext.Use<BehaviourTree.INodeResultConsumer<BehaviourTree.AIContext>>(new BehaviourTree.NullNodeResultConsumer<BehaviourTree.AIContext>());
                // The AI's trees are built from the game data once, when the context is set up.
                var behaviourTreeProvider = new BehaviourTreeProviderService<BehaviourTree.AIContext>();
                mContext.Use(behaviourTreeProvider);
                mContext.AddSubsystem(behaviourTreeProvider);
                var heatMapService = new HeatMapService<Sim>();
                mContext.Use(heatMapService);
                mContext.AddSubsystem(heatMapService);
                // The stats processor binds the simulation's stats service; its updaters listen on
                // the simulation's event system.
                var gameStatsService = new SimGameStatsUpdaterService();
                mContext.Use<GameStatsUpdaterServiceBase>(gameStatsService);
                mContext.AddSubsystem(gameStatsService);
                // Processors, stat filters and actions check their requirements through the
                // simulation's own validator; it binds the services its handlers read (sight,
                // map, events, the entity process).
                // The proximity searches over the commanders' target collections, which the target
                // partition processor keeps.
                var entityProximityService = new EntityProximityService(this, mContext.Get<Carbon.Core.Utility.Profiler.ScopeBasedProfiler<SimProfilerCategory>>());
                mContext.Use(entityProximityService);
                var requirementValidator = new SimRequirementValidator();
                mContext.Use<RequirementValidator<Sim>>(requirementValidator);
                mContext.AddSubsystem(requirementValidator);
                // What each commander sees: the sight, fog-of-war and snapshot processors share it.
                var sightChecker = new SightChecker();
                mContext.Use(sightChecker);
                mContext.AddSubsystem(sightChecker);
                // The checkpoint processor binds the checkpoint service: campaign mode from the
                // session's settings, the unit inventories a checkpoint keeps from the game data.
                var checkpointSaveService = new SaveLoad.CheckpointSaveService(mSessionSettings.IsCampaignMode);
                mContext.Use(checkpointSaveService);
                mContext.AddSubsystem(checkpointSaveService);
                // The power-ups' service follows the local commander and the game's power-up
                // attributes for the power-up processor and the scripts.
                var powerUpService = new PowerUpService();
                mContext.Use(powerUpService);
                mContext.AddSubsystem(powerUpService);
                // The session's script service keeps the local player's difficulty and game mode.
                var sessionScriptService = new SessionScriptService();
                mContext.Use(sessionScriptService);
                mContext.AddSubsystem(sessionScriptService);
                // The group position adjuster the jump processor binds, over the map's grids.
                var groupPositionAdjuster = new GroupPositionAdjuster();
                mContext.Use(groupPositionAdjuster);
                mContext.AddSubsystem(groupPositionAdjuster);
                DeferredSetupContext = new ServiceContext(mContext);
                // The AI's group service binds the process and validator the game map gives once
                // the context is set up.
                var aiGroupService = new AIGroupService();
                DeferredSetupContext.Use(aiGroupService);
                DeferredSetupContext.AddSubsystem(aiGroupService);
                mContext.AddSubsystem(this);
                mContext.SetUp();
                // The AI's group events go through the simulation's event system; the AI finds the
                // validator and the process through the game map, and data by key in the database.
                requirementValidator.EventSender = this;
                Carbon.Core.Map.RTSGameMap gameMap = mContext.Get<Carbon.Core.Map.RTSGameMap>();
                mProcessorServices.AddService(gameMap);
                gameMap.AddService(requirementValidator);
                gameMap.AddService<EntityProcess<Sim, SimCreationPayload>>(this);
                Carbon.Core.Resolve.Database<Sim>.Instance = AttributeDB;
                using (new ServiceContext.ApplyToContext(mProcessorServices))
                {
                    DeferredSetupContext.SetUp();
                }
                InitializeProcessors();
                ConsistencyRecordStore.StartRecording();
            }

            /// <summary>
            /// The game starts: the teams of the level's start locations, one commander per player
            /// slot (the local one becomes the local commander, AI ones are announced to the AI),
            /// the slots' starting entities and the level's placed entities are created; then
            /// commands that need a started game are accepted, and the controller's tick thread
            /// starts advancing frames once the start is posted.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Bootstrap()
            {
                InitializeStartComponentPools();
                var level = mContext.Get<LevelAttributes>();
                var teamMap = mContext.Get<TeamMap>();
                SlotStart[] starts = GetSlotStarts(Settings.PlayerLoadouts, level);

                CreateTeams(starts, teamMap);
                int localSlot = -1;
                for (int i = 0; i < starts.Length; ++i)
                {
                    starts[i].Commander = CreateCommander(starts[i], teamMap);
                    // A slot without a network player is local on every machine, so the first
                    // local slot a person plays gives the commands' commander.
                    if (localSlot < 0 && starts[i].Commander.IsValid && starts[i].Loadout.PlayerType != PlayerType.AI && starts[i].Loadout.IsLocal(false))
                    {
                        localSlot = starts[i].Loadout.SlotID;
                        LocalCommander = starts[i].Commander;
                    }
                }
                Post(TeamInitializationCompleteEvent.GetEvent());

                var slotCommanders = new List<CommanderInitializationInfo>(starts.Length);
                for (int i = 0; i < starts.Length; ++i)
                {
                    slotCommanders.Add(GetInitializationInfo(starts[i]));
                }
                SlotCommandersInitializedEvent slotCommandersInitialized = SlotCommandersInitializedEvent.GetEvent(slotCommanders, level);
                slotCommandersInitialized.LocalSlot = localSlot;
                Post(slotCommandersInitialized);

                for (int i = 0; i < starts.Length; ++i)
                {
                    if (starts[i].Commander.IsValid && starts[i].Loadout.PlayerType == PlayerType.AI)
                    {
                        Post(AICommanderCreatedEvent.GetEvent(starts[i].Commander, starts[i].Loadout.Roster.Faction));
                    }
                }

                for (int i = 0; i < starts.Length; ++i)
                {
                    SpawnStartLoadout(starts[i]);
                }
                SpawnPlacedEntities(level, starts);

                Post(GameStartEvent.GetEvent());
                GameStarted = true;
            }

            /// <summary>
            /// Ends the session's simulation: the tick loop stops and the record history is closed.
            /// The set-up itself is undone by TearDown.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Teardown()
            {
                IsSimulationOver = true;
                if (!ConsistencyRecordStore.Closed)
                {
                    ConsistencyRecordStore.StopRecording();
                }
                CommandRouter.Shutdown();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public int GetConsistencyChecksumSeed()
            {
                return mSessionSettings.RNGSeed;
            }

            /// <summary>
            /// Gives the other threads a turn while the controller holds the watchdog reset.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void SpinForLagWatchdog()
            {
                Thread.Yield();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Span<SimCommandBase> DeserializeCommandPacket(BinaryStreamReader reader)
            {
                return SimCommandPacket.Read(reader);
            }
        }
    }
}
