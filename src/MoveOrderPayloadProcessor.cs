using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Carbon.Core.Services;
using Carbon.Simulation.Data;
using Carbon.Simulation.FlowField;

namespace Carbon.Simulation
{
    public partial class MoveOrderPayloadProcessor : SimProcessorBase, IUse< RTSGameMap >, IUse< GroupPositionAdjuster >
    {
        private IEventBroadcaster mEventBroadcaster;

        private readonly Action< Entity< Sim > > mProcessMoveOrderDelegate;

        private GridRect mGridRect;

        private PathfindingDataLayer mPathfindingDataLayer;

        private GroupPositionAdjuster mGroupPositionAdjuster;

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
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        void IUse< GroupPositionAdjuster >.Bind( GroupPositionAdjuster service )
        {
            mGroupPositionAdjuster = service;
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        void IUse< GroupPositionAdjuster >.Unbind( GroupPositionAdjuster service )
        {
            mGroupPositionAdjuster = null;
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public override void OnInitialize( EntityProcess< Sim, SimCreationPayload > entityProcess )
        {
            mEventBroadcaster = entityProcess.ProcessState.SimEventBroadcaster;
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public override void OnShutdown( EntityProcess< Sim, SimCreationPayload > entityProcess )
        { }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        protected override void DoProcess( EntityProcess< Sim, SimCreationPayload > entityProcess, IConsistencyRecord consistencyRecord )
        {
            var entityDatabase = entityProcess.EntityDatabase;

            var globalEntity = entityDatabase.GlobalEntity;
            if( globalEntity != null == false )
            {
                LogWriter.Simulation.Error.Write( "globalEntity was null" );
                return;
            }

            var entitiesWithComponent = globalEntity.GetComponent< EntitiesWithComponentCollection >();
            if( entitiesWithComponent != null == false )
            {
                LogWriter.Simulation.Error.Write( $"entitiesWithComponent was null" );
                return;
            }

            // Visits only entities that currently hold a MoveOrderPayload; each visit removes or
            // replaces it.
            entitiesWithComponent.ForEachEntityWithComponentIndex< MoveOrderPayload >( mProcessMoveOrderDelegate );
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        private void ProcessMoveOrder( Entity< Sim > entity )
        {
            // Without a move sub-message the payload is dropped and no new order is issued.
            var subMessage = entity.GetComponent< SimMessageComponent< UnitSubMessage, MoveOrderSubMessage >>();
            if( subMessage != null == false )
            {
                entity.RemoveComponent< MoveOrderPayload >();

                return;
            }

            // Read before the payload is removed, so the order targets the entity's own current or
            // previous position.
            var targetPosition = entity.GetOrAddCurrentOrPreviousEntityState().PositionComponent.Position;

            // The old payload is removed before the new one is added, so the entity never holds
            // two.
            entity.RemoveComponent< MoveOrderPayload >();

            var payload = MoveOrderPayload.Reserve( targetPosition, MoveOrderType.Moving, default );

            AddMoveOrderPayload( entity, payload );

            // Assumes the adjuster is bound; it is null after Unbind.
            mGroupPositionAdjuster.ClearProvidedPosition( entity );
        }

        /// <summary>
        /// The payload is reserved only when the goal is entered, so a goal that never starts
        /// reserves nothing from the pool.
        /// </summary>
        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public static GoalBase CreateGoal( Vector2 targetLocation, MoveOrderType movementOrderType, Action< Entity< Sim >, GoalResult > onExitingCallback )
        {
            var goal = ReservedGoal.Reserve();

            goal.OnEnter += ( entity, entityProcess ) =>
            {
                AddMoveOrderPayload(
                    entity,
                    MoveOrderPayload.Reserve(
                        targetLocation, movementOrderType, onExitingCallback ) );
            };

            return goal;
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public static void AddMoveOrderPayload( Entity< Sim > entity, MoveOrderPayload payload )
        {
            // Any running movement action is removed so it cannot compete with the new order.
            entity.RemoveComponent< MovementActionComponent >();

            entity.AddComponent( payload );
        }
    }
}
