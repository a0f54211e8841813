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
            /// keyed by the blueprint element they read; the processors run in this order every
            /// tick: bookkeeping (tags, suspension, registries, timers), commanders, teams and
            /// relations, the level's script, the AI's maps and behaviour trees, objectives,
            /// cutscenes, the entities' orders, modes, goals and activation groups, stores, the
            /// power grid and trickles, attachments, displacement, collisions and spreading,
            /// awareness, targeting, hits, deaths (kills, death actions and rewards), repulsion and capture points, reporting, campaign
            /// checkpoints, then the despawns batched during the frame last. They are told that the simulation is
            /// initialized once the deferred context has bound their services
            /// (InitializeProcessors).
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void SetUp()
            {
                var initializers = new Dictionary<Type, List<EntityInitializer<Sim>>>
                {
                    { typeof(AbilityOrdersAttributes), new List<EntityInitializer<Sim>> { AbilityOrdersInitializer.Initializer } },
                    { typeof(AdjacencyAttributes), new List<EntityInitializer<Sim>> { AdjacencyInitializer.CreateInitializer(this) } },
                    { typeof(AggroAttributes), new List<EntityInitializer<Sim>> { AggroInitializer.Initializer } },
                    { typeof(AggroReactionAttributes), new List<EntityInitializer<Sim>> { AggroReactionInitializer.Initializer } },
                    { typeof(ArmorAttributes), new List<EntityInitializer<Sim>> { ArmorInitializer.Initializer } },
                    { typeof(CamouflageProviderAttributes), new List<EntityInitializer<Sim>> { CamouflageProviderInitializer.Initializer } },
                    { typeof(InventoryLoadoutAttributes), new List<EntityInitializer<Sim>> { StoreInitializer<Sim>.CreateInitializer(this) } },
                    { typeof(EntityModeAttributes), new List<EntityInitializer<Sim>> { EntityModeInitializer.Initializer } },
                    { typeof(ProgressionAttributes), new List<EntityInitializer<Sim>> { ProgressionInitializer.CreateInitializer(this) } },
                    { typeof(TrickleAttributesCollection), new List<EntityInitializer<Sim>> { TrickleInitializer.CreateInitializer(this) } },
                    { typeof(VerticalParabolicAttributes), new List<EntityInitializer<Sim>> { VerticalParabolicInitializer.Initializer } },
                };
                mProcessors = new Collection<Processor<Sim, SimCreationPayload>>();
                mProcessors.Add(new TagsProcessor());
                mProcessors.Add(new SuspendedProcessor());
                mProcessors.Add(new EntityRegistryProcessor());
                mProcessors.Add(new TimerProcessor());
                mProcessors.Add(new CommanderProcessor());
                mProcessors.Add(new TeamProcessor());
                mProcessors.Add(new CommanderRelationProcessor());
                mProcessors.Add(new SimScriptProcessor());
                mProcessors.Add(new HeatMapProcessor());
                mProcessors.Add(new BehaviourTreeProcessor());
                mProcessors.Add(new ObjectivesProcessor());
                mProcessors.Add(new NISProcessor());
                mProcessors.Add(new AbilityOrdersProcessor());
                mProcessors.Add(new EntityModeProcessor());
                mProcessors.Add(new GoalsProcessor());
                mProcessors.Add(new ActivationGroupProcessor());
                mProcessors.Add(new StoreProcessor());
                mProcessors.Add(new PowerGridProcessor());
                mProcessors.Add(new TrickleProcessor());
                mProcessors.Add(new AttachmentProcessor());
                mProcessors.Add(new DisplacementMovementProcessor());
                mProcessors.Add(new RTSCollisionResolutionProcessor());
                mProcessors.Add(new SpreadingProcessor());
                mProcessors.Add(new AwarenessProcessor());
                mProcessors.Add(new TargetingStateMachineProcessor());
                mProcessors.Add(new HitProcessor());
                mProcessors.Add(new VitalsProcessor());
                mProcessors.Add(new EntityLifetimeProcessor());
                mProcessors.Add(new RepulsorProcessor());
                mProcessors.Add(new CapturableProcessor());
                mProcessors.Add(new EntityTrackerReporterProcessor());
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
