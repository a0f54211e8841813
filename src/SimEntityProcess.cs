/*
 * SimulationBase is the simulation's entity process. It takes the attribute database, profiler and
 * debug draw through IUse bindings, registers the distribution and event subsystems, and gives new
 * entities their place components. SetUp must run before the first Tick: it loads settings, seeds
 * the RNG, and hangs an inner setup helper and the processors under the deferred setup context.
 * The first Tick then moves the stage from Setup to Running before the derived class's frame Tick
 * runs. Every event posted goes through a private event system that adds it to a checksum and then
 * hands it on to an asynchronous external system.
 */
namespace Carbon.Simulation
{
    using Carbon.Attributes;
    using Carbon.Core;
    using Carbon.Core.Collections;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Memory;
    using Carbon.Core.Pipeline;
    using Carbon.Core.Services;
    using Carbon.Core.Utility.Distribution;
    using Carbon.Core.Utility.Profiler;
    using Carbon.Simulation.Commands;
    using global::Carbon.Core.Numerics.Q64;
    using global::Carbon.Core.Pipeline;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using Random = Carbon.Core.Numerics.Q64.Random;

    public abstract class SimulationBase :
        EntityProcess<Sim, SimCreationPayload>,
        IUse<IAttributeDatabase>,
        IUse<ScopeBasedProfiler<SimProfilerCategory>>,
        IUse<DebugDraw>
    {
        #region data

        // Configuration

        private SimulationBaseSettings mSettings;
        /// <summary>
        /// SetUp replaces this with the attribute database's entry. Processors read it afterwards;
        /// MatchProcessor, for example, takes its DeltaTime from it.
        /// </summary>
        public SimulationBaseSettings Settings
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mSettings; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { this.mSettings = value; }
        }

        // Services
        private static readonly Name sCommandLabel = new Name("CommandQueue");
        private static readonly Name sProcessorsLabel = new Name("Processors");

        /// <summary>
        /// SetUp creates this from the looked-up settings' RNGSeed. AddSubsystemDependents hands it
        /// to the pseudo-random distributor.
        /// </summary>
        private Random mSimRNG;

        /// <summary>
        /// SetUp sets this to Setup. The first Tick moves it through PostSetup to Running and never
        /// goes back.
        /// </summary>
        private SimLifetimeStage mCurrentLifetimeStage;

        public IAttributeDatabase AttributeDB
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mAttributeDatabase; }
        }

        public Random SimRNG
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mSimRNG; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { this.mSimRNG = value; }
        }

        private SimulationBase.InnerSetUpHelper mInnerSetUp;

        /// <summary>
        /// This starts null. SetUp both wraps it in a new context and calls AddSubsystem on it, so
        /// a derived class must assign it before SetUp runs.
        /// </summary>
        private ServiceContext mDeferredSetupContext = null;
        protected ServiceContext DeferredSetupContext
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mDeferredSetupContext; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.mDeferredSetupContext = value; }
        }

        private IAttributeDatabase mAttributeDatabase;
        protected ScopeBasedProfiler<SimProfilerCategory> mProfiler;
        protected DebugDraw mDebugDraw;

        public SimLifetimeStage Stage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mCurrentLifetimeStage; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { this.mCurrentLifetimeStage = value; }
        }

        /// <summary>
        /// Registers the services this process provides, as opposed to the ones it binds through
        /// IUse.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void AddSubsystemDependents(ServiceContext context)
        {
            context.Use(this.mAttributeDatabase);

            {
                // mInnerSetUp and SimRNG are read as they stand at this call. SetUp is what
                // assigns both of them.
                var distSetupContext = new ServiceContext();
                context.AddSubsystem(distSetupContext, SetUpDependents.Distribution, StartupSequence.Services);
                distSetupContext.ExternalListener = this.mInnerSetUp;
                {
                    distSetupContext.AddSubsystem(new PseudoRandomDistributor(this.SimRNG));
                }
            }

            var eventSystem = new SimEventSystem();
            // A single SimEventSystem instance is used by this process and is also registered
            // under five service types below. Whichever type a consumer asks for, its posts reach
            // the same Post override and the same checksum.
            UseEventSystem(eventSystem);
            context.AddSubsystem(eventSystem, PreSetUp.Events);
            {
                context.Use<EventSystem>(eventSystem);
                context.Use<IConsistencyCheckedEventSystem>(eventSystem);

                context.Use<IEventSystem>(context.Get<EventSystem>());
                context.Use<IEventBroadcaster>(context.Get<EventSystem>());
                context.Use<IEventReceiver>(context.Get<EventSystem>());
            }
        }

        /// <summary>
        /// The settings value held before this call is what the database lookup is given. The RNG
        /// seed therefore comes from the entry that is returned, not from the value held before.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetUp(
            Dictionary<Type, List<EntityInitializer<Sim>>> initializers,
            Collection<Processor<Sim, SimCreationPayload>> processors)
        {
            this.Settings = this.mAttributeDatabase.GetEntry<SimulationBaseSettings>(this.mSettings);
            this.SimRNG = new Random(this.mSettings.RNGSeed, SimLifetimeStage.Setup);
            this.Stage = SimLifetimeStage.Setup;

            // The helper is added to the inner context first and the processors after it, in list
            // order. When the context sets up the helper, the helper calls back into InnerSetUp.
            this.mInnerSetUp = new SimulationBase.InnerSetUpHelper { Sim = this };
            var innerSetupContext = new ServiceContext(this.mDeferredSetupContext);
            this.mDeferredSetupContext.AddSubsystem(innerSetupContext);
            innerSetupContext.AddSubsystem(this.mInnerSetUp);

            for (int i = 0; i < processors.Count; ++i)
            {
                Processor<Sim, SimCreationPayload> processor = processors[i];
                innerSetupContext.AddSubsystem(processor);
            }
        }

        /// <summary>
        /// Overridable hook; InnerSetUpHelper invokes it when its setup context runs setup.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void InnerSetUp() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void InnerTearDown() { }

        /// <summary>
        /// The base teardown runs first and then the derived class's InnerTearDown. The helper is
        /// dropped only after that.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TearDown()
        {
            base.TearDown();

            this.InnerTearDown();

            this.mInnerSetUp = null;
        }

        /// <summary>
        /// Position and orientation are each taken from the descriptor when it has them and from
        /// the parent's model otherwise, independently of one another. An entity given a position
        /// but no orientation therefore sits at its own point and faces the parent's way.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEntityPreInitialize(Entity<Sim> entity, SimCreationPayload descriptor)
        {
            // An entity made for a commander is owned by it.
            if (descriptor.CommanderEntity.IsValid)
            {
                entity.AddComponent(CommanderOwnership<Sim>.Reserve(descriptor.CommanderEntity));
            }

            // Entities with neither a parent nor a position get no Position3DModel here.
            if (descriptor.ParentEntity.IsValid == false && descriptor.HasPosition == false)
            {
                return;
            }

            Position3DModel location = entity.Add<Position3DModel>();
            if (descriptor.HasPosition)
            {
                location.Adopt(descriptor.Position);
            }
            else
            {
                location.Adopt(descriptor.ParentEntity.Get<Position3DModel>());
            }

            if (descriptor.HasOrientation)
            {
                location.Adopt(descriptor.Orientation);
            }
            else
            {
                location.Adopt(descriptor.ParentEntity.Get<Position3DModel>().Orientation);
            }

            // The processors read the entity's place through its position and orientation
            // components, which start where the entity is made.
            entity.AddComponent(PositionComponent.Reserve(location.Position));
            entity.AddComponent(OrientationComponent.Reserve(location.Orientation));
        }

        /// <summary>
        /// This runs on every lifetime transition, but returns at once for any stage other than
        /// Instantiation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEntityPostInitialize(Entity<Sim> entity, EntityLifetimeStage updatedToLifetime)
        {
            // Only the Instantiation transition copies the parent entity's position.
            if (updatedToLifetime != EntityLifetimeStage.Instantiation)
            {
                return;
            }

            if (entity.Has<Position3DModel>())
            {
                var positionComponent = entity.Get<Position3DModel>();
                // The parent used here is the one recorded in the entity's own Position3DModel,
                // not the descriptor's parent.
                var commanderPositionComponent = positionComponent.ParentEntity.Get<Position3DModel>();
                // A parent without a model of its own leaves the entity where it was made.
                if (commanderPositionComponent != null)
                {
                    positionComponent.Adopt(commanderPositionComponent);
                }
            }
        }
        #endregion

        #region Thread Affinity

        /// <summary>
        /// Because of the Conditional attribute, calls to this method and to
        /// ClearRunningThreadAffinity are removed unless FEATURE_THREAD_CHECK is defined.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("FEATURE_THREAD_CHECK")]
        public void SetRunningThreadAffinity()
        {
            Define.SetCurrentThreadSignature(ThreadSignatures.Sim);
            ThreadGuard.SetRestrictedThread(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("FEATURE_THREAD_CHECK")]
        public void ClearRunningThreadAffinity()
        {
            Define.SetCurrentThreadSignature(ThreadSignatures.MainThread);
            ThreadGuard.RemoveRestrictedThread();
        }
        #endregion

        #region Processors and entities setup

        /// <summary>
        /// The first call also performs the Setup to PostSetup to Running transitions, posting one
        /// stage event for each. The Debug.Assert expects no commands on that first frame, but it
        /// only checks in debug builds. All the frame's work is measured under the Simulation
        /// profiler category.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Tick(SimFrameNumber frameNumber, Collection<SimCommandBase> commands, IConsistencyRecord consistencyRecord)
        {
            using (new ProfilerMeasureToken(this.mProfiler, SimProfilerCategory.Simulation))
            {
                if (this.Stage == SimLifetimeStage.Setup)
                {
                    this.TransitionToStage(SimLifetimeStage.PostSetup);
                    this.TransitionToStage(SimLifetimeStage.Running);

                    Debug.Assert(commands.IsEmpty == true);
                }

                this.Tick(frameNumber, consistencyRecord, commands);
            }
        }

        /// <summary>
        /// Stage is updated before the event is posted, so anything that reads Stage while handling
        /// the event sees the new stage. On the first Tick this posts Setup→PostSetup and then
        /// PostSetup→Running.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TransitionToStage(SimLifetimeStage newStage)
        {
            SimLifetimeStage previousStage = this.Stage;
            this.Stage = newStage;
            Post(SimLifetimeStageEvent.GetEvent(previousStage, newStage));
        }

        /// <summary>
        /// One frame of the simulation: the frame's commands, then the processors.
        /// </summary>
        protected abstract void Tick(SimFrameNumber frameNumber, IConsistencyRecord consistencyRecord, Collection<SimCommandBase> commands);
        #endregion

        #region Service Subsystems

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IAttributeDatabase>.Bind(IAttributeDatabase service)
        {
            this.mAttributeDatabase = service;
        }

        /// <summary>
        /// Unbinding keeps the stored reference; the same holds for the profiler and debug draw
        /// bindings below.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IAttributeDatabase>.Unbind(IAttributeDatabase service) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<ScopeBasedProfiler<SimProfilerCategory>>.Bind(ScopeBasedProfiler<SimProfilerCategory> service)
        {
            this.mProfiler = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<ScopeBasedProfiler<SimProfilerCategory>>.Unbind(ScopeBasedProfiler<SimProfilerCategory> service) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<DebugDraw>.Bind(DebugDraw service)
        {
            this.mDebugDraw = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<DebugDraw>.Unbind(DebugDraw service) { }
        #endregion

        #region Helpers

        /// <summary>
        /// Connects the service context's setup pass to SimulationBase.InnerSetUp. Its TearDown
        /// does nothing because SimulationBase.TearDown calls InnerTearDown itself.
        /// </summary>
        private class InnerSetUpHelper : ISetUp
        {
            public SimulationBase Sim;

            [MethodImpl(MethodImplOptions.NoInlining)]
            void ISetUp.SetUp()
            {
                this.Sim.InnerSetUp();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            void ISetUp.TearDown()
            {
            }
        }

        /// <summary>
        /// Dispatches events synchronously, keeps a running checksum of every event posted, and
        /// mirrors each event to the bound asynchronous event system.
        /// </summary>
        private sealed class SimEventSystem : SynchronousEventSystem, IConsistencyCheckedEventSystem, IUse<IAsynchronousEventSystem>
        {
            private readonly Checksum mChecksum = new Checksum();
            public Checksum EventChecksum
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get => this.mChecksum;
            }

            private IAsynchronousEventSystem mExternalEventSystem;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void Post(EventBase evt)
            {
                // The event enters the checksum before local handlers run. Events that handlers
                // post during dispatch are therefore added after the event that caused them.
                this.mChecksum.Accumulate(evt);

                base.Post(evt);
                // The external system gets the event only after base.Post returns. This relies on
                // a service having been bound, since Unbind sets the field to null.
                this.mExternalEventSystem.Post(evt);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            void IUse<IAsynchronousEventSystem>.Bind(IAsynchronousEventSystem service)
            {
                this.mExternalEventSystem = service;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            void IUse<IAsynchronousEventSystem>.Unbind(IAsynchronousEventSystem service)
            {
                this.mExternalEventSystem = null;
            }
        }
        #endregion
    }
}
