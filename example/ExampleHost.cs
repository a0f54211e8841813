using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.HealthChecking;
using Carbon.Core.Map;
using Carbon.Core.Metrics;
using Carbon.Core.MP;
using Carbon.Core.Pathfinding;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Core.Threading.Lightweight;
using Carbon.Core.Utility.Profiler;
using Carbon.Network;
using Carbon.Simulation;
using Carbon.Simulation.Data;
using Carbon.Simulation.SaveLoad;

namespace CarbonSimulationExample
{
    /// <summary>
    /// The host's part of a session: it loads the game data, builds the service context the
    /// controller and the simulation bind from, and starts, watches and ends the simulation through
    /// SimController. On one machine it opens a session of its own; as one peer of a game it plays
    /// the player slot it is given in the peer session it is given.
    /// </summary>
    public sealed class ExampleHost
    {
        private static readonly object sCommandPoolsLock = new object();
        private static int sHostsStarted;

        private readonly ServiceContext mContext = new ServiceContext();
        private readonly ServiceContext mSlotContext = new ServiceContext();
        private readonly ConcurrentQueue<string> mEventsSeen = new ConcurrentQueue<string>();
        private readonly PresentationEvents mPresentationEvents;
        private readonly ReplayService mReplays = new ReplayService();
        private readonly NetworkPlayerID mLocalPlayer;
        private bool mHoldsCommandPools;

        private const string kCheckpointFile = "campaign.json";

        public ExampleHost(string dataFolder) : this(dataFolder, null, 0)
        {
        }

        /// <summary>
        /// A peer of a game: the session comes from the game's network, the local slot is the
        /// player slot of the game data (with its network player) this host plays.
        /// </summary>
        public ExampleHost(string dataFolder, PeerSession session, int localSlot)
        {
            Database = new AttributeDatabase("game", typeof(Sim).Assembly);
            foreach (string file in Directory.GetFiles(dataFolder, "*.json"))
            {
                Database.LoadJson(File.ReadAllText(file));
            }
            if (session == null)
            {
                Session = new LocalSession { GameSettings = Database };
            }
            else
            {
                session.GameSettings = Database;
                Session = session;
                foreach (PlayerLoadoutSlot loadout in SimulationBaseSettings.Create(Database).PlayerLoadouts)
                {
                    if (loadout.SlotID == localSlot)
                    {
                        mLocalPlayer = loadout.NetworkPlayerID;
                    }
                }
            }
            StatBuffers = new StatBufferProvider(Database);
            Controller = new SimController(Session, new ConsoleErrorReporter(), new HostTaskProcessor());

            mContext.Use<IAttributeDatabase>(Database);
            mContext.Use(Database.GetEntry<GameAttributes>(null));
            mContext.Use(Database.GetEntry<LevelAttributes>(null));
            mContext.Use(new PoolConfigProvider());
            mContext.Use(new ScopeBasedProfiler<SimProfilerCategory>());
            mContext.Use(new DebugDraw());
            mContext.Use(new Carbon.Audio.ExternalAudioSourcesMetadataService());
            mPresentationEvents = new PresentationEvents(mEventsSeen);
            mPresentationEvents.Subscribe(new EventConsumer<SaveCampaignDataEvent>(OnSaveCampaignData));
            mContext.Use<IAsynchronousEventSystem>(mPresentationEvents);
            mContext.Use(Slots);
            mContext.Use<ISimulationMetrics>(new HostMetrics());
            mContext.Use<ISimControllerMetrics>(new HostMetrics());
            mContext.Use<IUserActionMetrics>(new HostMetrics());
            mContext.Use<ICoTaskRegistry>(new HostTaskRegistry());
            mContext.Use(mReplays);
            mContext.Use<IDebugMultiplayerInfoService>(new DebugMultiplayerInfoService());
            // The simulation keeps its own stats service and requirement validator; the host keeps
            // the stats' sample buffers, which the presentation reads.
            mContext.Use<IGameStatsBufferProvider>(StatBuffers);
            mContext.Use<IFrameController>(Controller);
            mContext.Use<INISLoaderService>(new HostNISLoader(Database.GetEntry<LevelAttributes>(null)));

            // The map the processors bind: the level's cells, one world unit each, from the origin,
            // with the pathability its custom pathfinding texture gives.
            LevelAttributes level = Database.GetEntry<LevelAttributes>(null);
            Map = new RTSGameMap(new GridRect((ushort)level.Width, (ushort)level.Height, Real.One, Vector2.Zero));
            // Every cell is open to every mover until something on the map blocks it, but for the
            // cells the level's texture blocks for walkers.
            Map.SetLayer(LoadPathability(Map.GridRect, dataFolder, level.CustomPathfinding, mLevelBlockedCells));
            // The level is flat: every cell stands on the ground at height zero, a tier a unit tall.
            Map.SetLayer(new HeightGridLayer(Map.GridRect, Real.One));
            mContext.Use(Map);
            mContext.AddSubsystem(Controller);
        }

        public AttributeDatabase Database { get; }
        public ISession Session { get; }
        public SimController Controller { get; }
        public PlayerSlotManager Slots { get; } = new PlayerSlotManager();
        public RTSGameMap Map { get; }

        /// <summary>
        /// The cells the level's custom pathfinding texture blocks for walkers.
        /// </summary>
        public IReadOnlyCollection<GridCellID> LevelBlockedCells => mLevelBlockedCells;
        private readonly List<GridCellID> mLevelBlockedCells = new List<GridCellID>();
        public StatBufferProvider StatBuffers { get; }
        public IFrameController Frames => Controller;

        /// <summary>
        /// The folder the host keeps the campaign's checkpoint file in; without one the host keeps
        /// no checkpoints.
        /// </summary>
        public string CheckpointFolder { get; set; }

        /// <summary>
        /// Why the session did not start from the mission's checkpoint (the file is missing or
        /// damaged, or holds no checkpoint of the mission); null when it did or when the host keeps
        /// no checkpoints.
        /// </summary>
        public string CheckpointReport { get; private set; }

        /// <summary>
        /// The replay file the host records the session to, and the one it plays back (null: none).
        /// </summary>
        public string RecordReplay { get; set; }
        public string PlayReplay { get; set; }

        private string CheckpointPath => Path.Combine(CheckpointFolder, kCheckpointFile);

        private string MissionName => Database.GetEntry<LevelAttributes>(null)?.Name ?? string.Empty;

        /// <summary>
        /// Events in the order the presentation saw them, as the simulation posted them to the
        /// asynchronous system.
        /// </summary>
        public IReadOnlyCollection<string> EventsSeen => mEventsSeen;

        /// <summary>
        /// Set-up starts the tick thread; priming sets the simulation up below the host's context;
        /// the beginning bootstraps the game, from which the frames advance.
        /// </summary>
        public void Start()
        {
            LoadCheckpoint();
            InitializeCommandPools();
            mContext.SetUp();
            Controller.PrimeSimulation();
            // The slot manager follows the slots on the simulation's events from the start on.
            mSlotContext.Use((IEventSystem)Controller.SimEventSystem);
            mSlotContext.AddSubsystem(Slots);
            mSlotContext.SetUp();
            // A peer's game starts with its own player as the machine's player, so its slot is
            // the local one.
            if (mLocalPlayer.IsValid())
            {
                NetworkManager.Instance.LocalPlayer = new NetworkPlayer(mLocalPlayer);
            }
            StartReplay();
            Controller.BeginSimulation();
        }

        /// <summary>
        /// A recording goes to its file frame by frame from the first frame on. A playback loads its
        /// file at the game's start, when the entity system that its commands' entities are read
        /// into stands, and plays it from the first frame to the last recorded one.
        /// </summary>
        private void StartReplay()
        {
            if (RecordReplay != null)
            {
                mReplays.SimReplay = new Replay(attempt => RecordReplay);
                mReplays.SimReplay.BeginWrite(SimulationBaseSettings.Create(Database), Database.GetEntry<LevelAttributes>(null));
            }
            if (PlayReplay != null)
            {
                Controller.SimEventSystem.AddHandler<GameStartEvent>(e =>
                {
                    var replay = new Replay(attempt => PlayReplay);
                    replay.LoadFromFile();
                    mReplays.CurrentCommandGenerator = replay;
                    mReplays.CurrentChecksumProvider = replay;
                    mReplays.BeginningFrame = SimFrameNumber._1.Absolute;
                    mReplays.EndingFrame = replay.LastRecordedFrame.Absolute + 1;
                });
            }
        }

        /// <summary>
        /// The network of a game whose peers are all in this process: the simulation's messages
        /// are registered with the factory that reads them back at each peer.
        /// </summary>
        public static PeerNetwork CreatePeerNetwork()
        {
            var factory = new NetworkMessageFactory();
            CarbonSimNetworkMessageRegistrar.Register(factory);
            return new PeerNetwork(factory);
        }

        public bool WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(5);
            }
            return true;
        }

        public void Stop()
        {
            Controller.EndSimulation();
            mSlotContext.TearDown();
            mContext.TearDown();
            ShutdownCommandPools();
        }

        /// <summary>
        /// Every cell can be walked and flown over, except the cells that the level's custom
        /// pathfinding texture (a plain PBM bitmap in the data folder: a 1 marks a blocked cell,
        /// row r of the bitmap is the map's row r and column c its column c) blocks for walkers.
        /// </summary>
        private static PathfindingDataLayer LoadPathability(GridRect gridRect, string dataFolder, string customPathfinding, List<GridCellID> blockedCells)
        {
            var pathability = new PathfindingDataLayer(gridRect);
            string texture = string.IsNullOrEmpty(customPathfinding) ? null : Path.Combine(dataFolder, customPathfinding);
            if (texture == null || !File.Exists(texture))
            {
                return pathability;
            }

            var values = new List<string>();
            foreach (string line in File.ReadAllLines(texture))
            {
                string content = line.Split('#')[0];
                values.AddRange(content.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            }
            if (values.Count < 3 || values[0] != "P1")
            {
                throw new InvalidDataException($"{texture} is not a plain PBM bitmap.");
            }

            int width = int.Parse(values[1]);
            int height = int.Parse(values[2]);
            string bits = string.Concat(values.GetRange(3, values.Count - 3));
            PathfindingGridLayer walkers = pathability.GetGridLayer(PathfindingType.Walk);
            for (int row = 0; row < height; ++row)
            {
                for (int column = 0; column < width; ++column)
                {
                    var cell = new GridCellID(column, row);
                    if (bits[row * width + column] == '1' && gridRect.IsValidCell(cell))
                    {
                        walkers.SetBlocked(cell, true);
                        blockedCells.Add(cell);
                    }
                }
            }
            return pathability;
        }

        /// <summary>
        /// The mission's checkpoint in the checkpoint file becomes the campaign progress that a
        /// checkpoint load restores; a file that is missing, damaged or without the mission is
        /// reported, and the session starts without a checkpoint.
        /// </summary>
        private void LoadCheckpoint()
        {
            if (CheckpointFolder == null)
            {
                return;
            }

            CheckpointReport = null;
            SaveLoadManager.SaveCampaignProgress(new CampaignProgressSaveData(true));
            MissionSaveData? saved = SaveLoadManager.GetCampaignProgress(CheckpointPath, out bool errored);
            CampaignProgressSaveData progress = default;
            if (errored)
            {
                CheckpointReport = $"The checkpoint file {CheckpointPath} is damaged; the session starts without a checkpoint.";
            }
            else if (saved == null)
            {
                CheckpointReport = $"There is no checkpoint file {CheckpointPath}; the session starts without a checkpoint.";
            }
            else if (saved.Value.missionData == null || !saved.Value.missionData.TryGetValue(MissionName, out progress))
            {
                CheckpointReport = $"The checkpoint file {CheckpointPath} holds no checkpoint of {MissionName}; the session starts without a checkpoint.";
            }
            else
            {
                SaveLoadManager.SaveCampaignProgress(progress);
                return;
            }

            Console.Error.WriteLine(CheckpointReport);
        }

        /// <summary>
        /// The simulation has taken a checkpoint: the campaign progress it holds is written to the
        /// checkpoint file as the mission's checkpoint.
        /// </summary>
        private void OnSaveCampaignData(SaveCampaignDataEvent evt)
        {
            CampaignProgressSaveData? progress = SaveLoadManager.GetCurrentCampaignProgress();
            if (CheckpointFolder == null || progress == null)
            {
                return;
            }

            var saved = new MissionSaveData(true);
            saved.missionData[MissionName] = progress.Value;
            Directory.CreateDirectory(CheckpointFolder);
            if (!SaveLoadManager.SaveProgressToFile(CheckpointPath, saved))
            {
                Console.Error.WriteLine($"The checkpoint could not be written to {CheckpointPath}.");
            }
        }

        /// <summary>
        /// The player commands the host makes through SimCommandFactory come from its pools. The
        /// pools are the process's: the first host to start makes them, the last to stop ends them.
        /// </summary>
        private void InitializeCommandPools()
        {
            lock (sCommandPoolsLock)
            {
                if (!mHoldsCommandPools && sHostsStarted++ == 0)
                {
                    MakeCommandPools();
                }
                mHoldsCommandPools = true;
            }
        }

        private void ShutdownCommandPools()
        {
            lock (sCommandPoolsLock)
            {
                if (mHoldsCommandPools && --sHostsStarted == 0)
                {
                    EndCommandPools();
                }
                mHoldsCommandPools = false;
            }
        }

        private static void MakeCommandPools()
        {
            SimCommandFactory.InitializeAbilityCommand();
            SimCommandFactory.InitializeToggleAutocastAbilityCommand();
            SimCommandFactory.InitializeCancelProductionCommand();
            SimCommandFactory.InitializeBroadcastMapPingCommand();
            SimCommandFactory.InitializePlayerQuitCommand();
            SimCommandFactory.InitializeExecuteScriptCommand();
            SimCommandFactory.InitializeRequestSkipNISCommand();
        }

        private static void EndCommandPools()
        {
            SimCommandFactory.ShutdownAbilityCommand();
            SimCommandFactory.ShutdownToggleAutocastAbilityCommandPool();
            SimCommandFactory.ShutdownCancelProductionCommand();
            SimCommandFactory.ShutdownBroadcastMapPingCommand();
            SimCommandFactory.ShutdownPlayerQuitCommand();
            SimCommandFactory.ShutdownExecuteScriptCommand();
            SimCommandFactory.ShutdownRequestSkipNISCommand();
        }

        /// <summary>
        /// The presentation's side of the asynchronous event system: events the simulation posts
        /// are noted as they arrive and reach the subscribers when the host flushes them.
        /// </summary>
        private sealed class PresentationEvents : IAsynchronousEventSystem
        {
            private readonly ConcurrentQueue<string> mSeen;
            private readonly ConcurrentQueue<EventBase> mPending = new ConcurrentQueue<EventBase>();
            private readonly ConcurrentDictionary<Type, Delegate> mHandlers = new ConcurrentDictionary<Type, Delegate>();

            public PresentationEvents(ConcurrentQueue<string> seen)
            {
                mSeen = seen;
            }

            public void Post(EventBase evt)
            {
                mSeen.Enqueue(evt.GetType().Name);
                mPending.Enqueue(evt);
            }

            public void Process(Func<EventBase, bool> filter)
            {
                while (mPending.TryDequeue(out EventBase evt))
                {
                    if (filter(evt) && mHandlers.TryGetValue(evt.GetType(), out Delegate handler) && handler != null)
                    {
                        handler.DynamicInvoke(evt);
                    }
                }
            }

            public void Subscribe<T>(EventConsumer<T> consumer) where T : EventBase
            {
                mHandlers.AddOrUpdate(typeof(T), consumer.Handler, (type, handlers) => Delegate.Combine(handlers, consumer.Handler));
            }

            public void Unsubscribe<T>(EventConsumer<T> consumer) where T : EventBase
            {
                mHandlers.AddOrUpdate(typeof(T), (Delegate)null, (type, handlers) => Delegate.Remove(handlers, consumer.Handler));
            }
        }

        /// <summary>
        /// One sample buffer per stat, made by the stat's attributes when its updater first asks
        /// for it.
        /// </summary>
        public sealed class StatBufferProvider : IGameStatsBufferProvider
        {
            private readonly ConcurrentDictionary<Suid, IStatBuffer> mBuffers = new ConcurrentDictionary<Suid, IStatBuffer>();
            private readonly IAttributeDatabase mDatabase;

            public StatBufferProvider(IAttributeDatabase database)
            {
                mDatabase = database;
            }

            public IStatBuffer GetBufferForStat(Suid statID)
            {
                return mBuffers.GetOrAdd(statID, id => ((StatAttributesBase)mDatabase.GetObject(id)).CreateStatBuffer());
            }
        }

        private sealed class HostMetrics : ISimulationMetrics, ISimControllerMetrics, IUserActionMetrics
        {
            public Measure SimulationIdleMS { get; } = new Measure();
            public Measure SimulationProcessMS { get; } = new Measure();
            public Measure SimComponentAllocations { get; } = new Measure();
            public Measure SimControllerBufferContiguity { get; } = new Measure();
            public Measure SimControllerMinBufferDelta { get; } = new Measure();
            public Measure SimControllerMaxBufferDelta { get; } = new Measure();
            public Measure SimControllerTicksMissedPres { get; } = new Measure();
            public Measure SimControllerTicksMissedRecovery { get; } = new Measure();
            public Counter SimControllerStallsNet { get; } = new Counter();
            public Counter SimControllerStallPres { get; } = new Counter();
            public Counter UserAPM { get; } = new Counter();
            public Counter UserEAPM { get; } = new Counter();

            public void TrackTotalSimFrames(long frames)
            {
            }

            public void TrackTickTime(Real ticks)
            {
            }
        }

        private sealed class HostTaskRegistry : ICoTaskRegistry
        {
        }

        private sealed class HostTaskProcessor : CoTaskProcessorBase
        {
        }

        /// <summary>
        /// The presentation's scene loader: the level's scenes by name; this host shows no scenes,
        /// so each is ready at once and has no timed events.
        /// </summary>
        private sealed class HostNISLoader : INISLoaderService
        {
            private readonly LevelAttributes mLevel;

            public HostNISLoader(LevelAttributes level) => mLevel = level;

            public LevelNISDescriptor GetNIS(string nisName)
            {
                LevelNISDescriptor descriptor = null;
                mLevel?.NISRef?.Resolved?.LevelNISes?.TryGetValue(nisName, out descriptor);
                return descriptor;
            }

            public void PreloadNIS(LevelNISDescriptor nisDescriptor) { }
            public void StartNIS(LevelNISDescriptor nisDesc) { }
            public void InterruptNIS(LevelNISDescriptor nisDesc) { }
            public void UnloadNIS(LevelNISDescriptor nisDescriptor) { }
            public void UnloadAllScenes() { }
            public bool IsSceneLoading(LevelNISDescriptor nisDesc) => false;
            public bool IsSceneReady(LevelNISDescriptor nisDesc) => true;
            public List<NISCustomTrigger> GetCustomTriggersForNIS(LevelNISDescriptor nisDesc) => new List<NISCustomTrigger>();
        }

        private sealed class ConsoleErrorReporter : IErrorReporter
        {
            public void PostReport(ErrorReport report) => Console.Error.WriteLine($"{report.Severity}: {report.Title}: {report.Exception}");
        }
    }
}
