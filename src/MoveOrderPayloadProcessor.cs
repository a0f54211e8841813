using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Turns the move orders that actions and goals leave on entities (MoveOrderPayload) into
    /// movement: the order's location, moved onto the nearest cell the mover can stand on, becomes
    /// the destination of the mover's move-to-position state. An attack-move order of an entity
    /// that runs goals becomes its attack-move goal (CreateGoal), which walks it there and stops
    /// it to fight on the way.
    /// </summary>
    public partial class MoveOrderPayloadProcessor : SimProcessorBase, IUse< RTSGameMap >
    {
        private IEventBroadcaster mEventBroadcaster;

        private EntityProcess< Sim, SimCreationPayload > mEntityProcess;

        private readonly Action< Entity< Sim > > mProcessMoveOrderDelegate;

        private readonly Collection< Entity< Sim > > mOrderedEntities = new Collection< Entity< Sim > >();

        private GridRect mGridRect;

        private PathfindingDataLayer mPathfindingDataLayer;

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public MoveOrderPayloadProcessor()
            : base( SimProfilerCategory.Movement, nameof( MoveOrderPayloadProcessor ) )
        {
            mProcessMoveOrderDelegate = ProcessMoveOrder;
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        void IUse< RTSGameMap >.Bind( RTSGameMap service )
        {
            // Subscribes first, then runs the handler directly if the map is already loaded, so a
            // map loaded before binding is not missed.
            service.OnLoadSuccessEvent += OnGameMapLoaded;

            if( service.IsLoaded )
            {
                OnGameMapLoaded( service );
            }
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        void IUse< RTSGameMap >.Unbind( RTSGameMap service )
        {
            service.OnLoadSuccessEvent -= OnGameMapLoaded;
            mPathfindingDataLayer = null;
        }

        /// <summary>
        /// The grid and pathability that orders are checked against.
        /// </summary>
        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        private void OnGameMapLoaded( RTSGameMap gameMap )
        {
            mGridRect = gameMap.GridRect;
            mPathfindingDataLayer = gameMap.Pathability;
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public override void OnInitialize( EntityProcess< Sim, SimCreationPayload > entityProcess )
        {
            mEventBroadcaster = entityProcess;
            mEntityProcess = entityProcess;
            MoveOrderPayload.InitializePooledComponentID( entityProcess.EntitySystem, entityProcess.ComponentPools );
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public override void OnShutdown( EntityProcess< Sim, SimCreationPayload > entityProcess )
        { }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        protected override void DoProcess( EntityProcess< Sim, SimCreationPayload > entityProcess, IConsistencyRecord consistencyRecord )
        {
            // Visits only entities that currently hold a MoveOrderPayload; each visit removes it.
            // They are gathered first, since the visits change the entities' components.
            mOrderedEntities.Clear();
            foreach( var entity in entityProcess.EntitySystem.Query().HasAll< MoveOrderPayload >() )
            {
                mOrderedEntities.Add( entity );
            }

            for( int i = 0; i < mOrderedEntities.Count; ++i )
            {
                mProcessMoveOrderDelegate( mOrderedEntities[ i ] );
            }
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        private void ProcessMoveOrder( Entity< Sim > entity )
        {
            var payload = entity.GetComponent< MoveOrderPayload >();

            // Without a mover the payload is dropped and no movement starts; the order's callback
            // hears that it was interrupted.
            var subMessage = entity.GetComponent< MovementStateComponent >();
            if( subMessage != null == false )
            {
                entity.RemoveComponent< MoveOrderPayload >();
                payload.OnExitingCallback?.Invoke( entity, GoalResult.Interrupted );
                payload.Release();

                return;
            }

            // Read before the payload is removed: a location the mover cannot stand on is moved
            // to the nearest one it can, so the mover never walks into a blocked cell.
            var targetPosition = payload.MovementOrderLocation;
            if( mPathfindingDataLayer != null )
            {
                var pathfindingGridLayer = PathfindingSimHelper.GetPathfindingGridLayer( entity, mPathfindingDataLayer );
                targetPosition = PathfindingSimHelper.GetClosestValidMoveTargetLocation( targetPosition, VGPathFinder.GetPathfindingRadius( entity ), pathfindingGridLayer, mGridRect );
            }

            // The payload is removed before the movement starts, so the entity never holds an
            // order that is already under way.
            entity.RemoveComponent< MoveOrderPayload >();

            // An attack-move is carried out by the goal for its order type, queued on the entity's
            // goals with the order's callback; the default goal the entity runs meanwhile gives
            // way to it, as it gives way to an attack order.
            var goalsComponent = entity.GetComponent< GoalsComponent >();
            if( payload.MovementOrderType == MoveOrderType.AttackMove && goalsComponent != null )
            {
                var goal = CreateGoal( targetPosition, payload.MovementOrderType, payload.OnExitingCallback );
                if( goalsComponent.ActiveGoalStack.Count > 0 && GoalsProcessor.GetCurrentGoal( entity ) == goalsComponent.DefaultGoal )
                {
                    GoalsProcessor.ExitActiveGoalStack( entity, mEntityProcess );
                }
                GoalsProcessor.AddGoal( entity, goal );

                payload.Release();

                return;
            }

            var moveParameters = new MoveToPositionParameters( new Vector3( targetPosition, PositionComponent.GetPosition3( entity ).Y ), Dimensions.TwoDimensional, false );

            MovementStateComponent.SetToMoveTo( entity, moveParameters, payload.OnExitingCallback, mEventBroadcaster );

            payload.Release();
        }

        /// <summary>
        /// The payload is reserved only when the goal is entered, so a goal that never starts
        /// reserves nothing from the pool. An attack-move order's goal is the attack-move goal,
        /// which orders its walks itself.
        /// </summary>
        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public static GoalBase CreateGoal( Vector2 targetLocation, MoveOrderType movementOrderType, Action< Entity< Sim >, GoalResult > onExitingCallback )
        {
            if( movementOrderType == MoveOrderType.AttackMove )
            {
                return AttackMoveGoal.Reserve( targetLocation, onExitingCallback );
            }

            var goal = MoveGoal.Reserve( targetLocation, movementOrderType, onExitingCallback );

            return goal;
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public static void AddMoveOrderPayload( Entity< Sim > entity, MoveOrderPayload payload )
        {
            // A move order still waiting is removed so it cannot compete with the new order.
            var pendingPayload = entity.GetComponent< MoveOrderPayload >();
            if( pendingPayload != null )
            {
                entity.RemoveComponent< MoveOrderPayload >();
                pendingPayload.OnExitingCallback?.Invoke( entity, GoalResult.Interrupted );
                pendingPayload.Release();
            }

            entity.AddComponent( payload );
        }
    }
}
