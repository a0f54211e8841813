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
using Carbon.Simulation;
using Carbon.Simulation.Data;

namespace CarbonSimulationExample
{
    /// <summary>
    /// The host's part of a session on one machine: it loads the game data, builds the service
    /// context the controller and the simulation bind from, and starts, watches and ends the
    /// simulation through SimController.
    /// </summary>
    public sealed class ExampleHost
    {
        private readonly ServiceContext mContext = new ServiceContext();
        private readonly ServiceContext mSlotContext = new ServiceContext();
        private readonly ConcurrentQueue<string> mEventsSeen = new ConcurrentQueue<string>();

        public ExampleHost(string dataFolder)
        {
            Database = new AttributeDatabase("game", typeof(Sim).Assembly);
            foreach (string file in Directory.GetFiles(dataFolder, "*.json"))
            {
                Database.LoadJson(File.ReadAllText(file));
            }
            Session = new LocalSession { GameSettings = Database };
            StatBuffers = new StatBufferProvider(Database);
            Controller = new SimController(Session, new ConsoleErrorReporter(), new HostTaskProcessor());

            mContext.Use<IAttributeDatabase>(Database);
            mContext.Use(Database.GetEntry<GameAttributes>(null));
            mContext.Use(Database.GetEntry<LevelAttributes>(null));
            mContext.Use(new PoolConfigProvider());
            mContext.Use(new ScopeBasedProfiler<SimProfilerCategory>());
            mContext.Use(new DebugDraw());
            mContext.Use(new Carbon.Audio.ExternalAudioSourcesMetadataService());
            mContext.Use<IAsynchronousEventSystem>(new PresentationEvents(mEventsSeen));
            mContext.Use(Slots);
            mContext.Use<ISimulationMetrics>(new HostMetrics());
            mContext.Use<ISimControllerMetrics>(new HostMetrics());
            mContext.Use<IUserActionMetrics>(new HostMetrics());
            mContext.Use<ICoTaskRegistry>(new HostTaskRegistry());
            mContext.Use(new ReplayService());
            mContext.Use<IDebugMultiplayerInfoService>(new DebugMultiplayerInfoService());
            // The simulation keeps its own stats service and requirement validator; the host keeps
            // the stats' sample buffers, which the presentation reads.
            mContext.Use<IGameStatsBufferProvider>(StatBuffers);
            mContext.Use<IFrameController>(Controller);
            mContext.Use<INISLoaderService>(new HostNISLoader(Database.GetEntry<LevelAttributes>(null)));

            // The map the processors bind: the level's cells, one world unit each, from the origin,
            // with the pathability its custom pathfinding texture gives.
            LevelAttributes level = Database.GetEntry<LevelAttributes>(null);
            var gameMap = new RTSGameMap(new GridRect((ushort)level.Width, (ushort)level.Height, Real.One, Vector2.Zero));
            gameMap.SetLayer(LoadPathability(gameMap.GridRect, dataFolder, level.CustomPathfinding));
            mContext.Use(gameMap);
            mContext.AddSubsystem(Controller);
        }

        public AttributeDatabase Database { get; }
        public LocalSession Session { get; }
        public SimController Controller { get; }
        public PlayerSlotManager Slots { get; } = new PlayerSlotManager();
        public StatBufferProvider StatBuffers { get; }
        public IFrameController Frames => Controller;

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
            InitializeCommandPools();
            mContext.SetUp();
            Controller.PrimeSimulation();
            // The slot manager follows the slots on the simulation's events from the start on.
            mSlotContext.Use((IEventSystem)Controller.SimEventSystem);
            mSlotContext.AddSubsystem(Slots);
            mSlotContext.SetUp();
            Controller.BeginSimulation();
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
        private static PathfindingDataLayer LoadPathability(GridRect gridRect, string dataFolder, string customPathfinding)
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
                    }
                }
            }
            return pathability;
        }

        /// <summary>
        /// The player commands the host makes through SimCommandFactory come from its pools.
        /// </summary>
        private static void InitializeCommandPools()
        {
            SimCommandFactory.InitializeAbilityCommand();
            SimCommandFactory.InitializeToggleAutocastAbilityCommand();
            SimCommandFactory.InitializeCancelProductionCommand();
            SimCommandFactory.InitializeBroadcastMapPingCommand();
            SimCommandFactory.InitializePlayerQuitCommand();
            SimCommandFactory.InitializeExecuteScriptCommand();
            SimCommandFactory.InitializeRequestSkipNISCommand();
        }

        private static void ShutdownCommandPools()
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
