using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Runs each mover's movement pipeline once per tick: its path is kept up and its waypoint
    /// chosen, then its current movement state moves it for the tick. A state that finishes
    /// returns the mover to idle.
    /// </summary>
    public class MovementStateProcessor : SimProcessorBase, Carbon.Core.Services.IUse<PoolConfigProvider>, Carbon.Core.Services.IUse<RTSGameMap>
    {
        /// <summary>
        /// Label used to name the current movement state.
        /// </summary>
        static readonly Name sCurrentStateLabel = new Name(typeof(MovementStateProcessor), "CurrentState");

        PoolConfigProvider mPoolConfigProvider;

        PoolManager mMovementStatePools;
        private readonly Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>, IConsistencyRecord> mProcessStateMachineDelegate;

        private readonly Collection<Entity<Sim>> mMovers = new Collection<Entity<Sim>>();
        private readonly VGPathFindScratchpad mPathFindScratchpad = new VGPathFindScratchpad();
        private RTSGameMap mGameMap;
        private Real mTickDuration;
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MovementStateProcessor()
            : base(SimProfilerCategory.Movement, nameof(MovementStateProcessor))
        {
            mProcessStateMachineDelegate = ProcessStateMachine;
        }
    
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // The pool config provider must be bound through IUse before initialization.
            Assert.That(mPoolConfigProvider != null);

            // Pools are created per processor here and disposed in OnShutdown. The states and goals
            // take theirs from the latest one, so simulations in one process share them.
            mMovementStatePools = new PoolManager(mPoolConfigProvider);
            MoveToPositionMovementState.InitializePooledState(mMovementStatePools);
            GetInRangeToTargetMovementState.InitializePooledState(mMovementStatePools);

            // The goals that move a mover come from their own pools.
            MoveGoal.InitializePool();
            GetInRangeGoal.InitializePool();
            FollowGoal.InitializePool();

            // The components a mover is made with and those its states attach.
            MovementStateComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            MoveDirection.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            MoveDestination.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            PathComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            RangeData.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            HoldGoalComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            VelocityComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            Mover3DComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);

            // Each tick moves the movers for one tick's duration.
            mTickDuration = Real.One / ((Sim.Simulation)entityProcess).TicksPerSecond;

            mEntityProcess = entityProcess;
            entityProcess.AddHandler<MovementFinishedEvent<Sim>>(MovementFinishedEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            Assert.That(
            
            mMovementStatePools != null);

            entityProcess.RemoveHandler<MovementFinishedEvent<Sim>>(MovementFinishedEventHandler);

            
            // After this, the processor needs OnInitialize again before its pools can be used.
            mMovementStatePools.Dispose();
            mMovementStatePools = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // The movers are gathered first, since their states change their components.
            mMovers.Clear();
            foreach (var mover in entityProcess.EntitySystem.Query().HasAll<MovementStateComponent>())
            {
                mMovers.Add(mover);
            }

            for (int i = 0; i < mMovers.Count; ++i)
            {
                mProcessStateMachineDelegate(mMovers[i], entityProcess, consistencyRecord);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ProcessStateMachine(Entity<Sim> moverEntity, EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            MovementStateComponent movementStateEntry = moverEntity.GetComponent<MovementStateComponent>();

            if (movementStateEntry == null || !moverEntity.IsAlive)
            {
                return;
            }

            {
                // Each mover gets a full tick of time at the start. The pipeline receives that
                // budget in both its input and its output.
                var remainingTime = mTickDuration;

                // Do pipeline execution
                {
                    // A mover with a path first keeps it up and picks its waypoint.
                    if (moverEntity.HasComponent<PathComponent>() && moverEntity.HasComponent<MoveDestination>() && mGameMap?.Pathability != null)
                    {
                        var pathfindingGridLayer = PathfindingSimHelper.GetPathfindingGridLayer(moverEntity, mGameMap);
                        VGPathFinder.ProcessPathFinding(mPathFindScratchpad, moverEntity, pathfindingGridLayer, pathfindingGridLayer.Gaps, new PathfindRaycaster(pathfindingGridLayer));
                    }

                    // Then the current state moves it, or leaves it as it is.
                    var dataOutput = new MovementStatePayload(movementStateEntry, entityProcess, remainingTime);
                    movementStateEntry.CurrentState.TickState(moverEntity, dataOutput);
                }

                consistencyRecord.AddElement(sCurrentStateLabel, movementStateEntry.GetChecksum());
            }
        }

        /// <summary>
        /// A state that finished returns its mover to idle, unless the mover has left that state
        /// already.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void MovementFinishedEventHandler(MovementFinishedEvent<Sim> ev)
        {
            var movementSM = ev.Mover.GetComponent<MovementStateComponent>();

            if (movementSM == null || movementSM.CurrentState != ev.State)
            {
                return;
            }

            MovementStateComponent.SetToIdle(ev.Mover, mEntityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Carbon.Core.Services.IUse<PoolConfigProvider>.Bind(PoolConfigProvider service)
        {
            mPoolConfigProvider = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Carbon.Core.Services.IUse<PoolConfigProvider>.Unbind(PoolConfigProvider service)
        {
            // Clears the reference without checking which service is passed in.
            mPoolConfigProvider = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Carbon.Core.Services.IUse<RTSGameMap>.Bind(RTSGameMap service)
        {
            mGameMap = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Carbon.Core.Services.IUse<RTSGameMap>.Unbind(RTSGameMap service)
        {
            mGameMap = null;
        }
    }
}
