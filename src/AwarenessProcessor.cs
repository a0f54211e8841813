using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Algorithms;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.NumericAttributes;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Simulation.Data;
using Carbon.Simulation.Extensions;

namespace Carbon.Simulation
{
    public partial class AwarenessProcessor : SimProcessorBase, IUse< GameAttributes >
    {
        /// <summary>
        /// An entity that already holds this many awarenesses is skipped for the tick.
        /// </summary>
        private const int kMaxAwarenessesPerTick = 150;

        private const int kSpatialCellInitialCapacity = 20;
        
        /// <summary>
        /// Added to the configured radius so entities just past it are still found; config 10 gives
        /// a radius of 12.
        /// </summary>
        private static readonly Real kAwarenessRadiusBuffer = new Real( 2 );
        /// <summary>
        /// Cells are twice the radius wide; radius 12 gives 24-unit cells.
        /// </summary>
        private static readonly Real kSpatialGridCellRatio  = new Real( 2 );

        private readonly SpatialGrid< Entity< Sim > >    mSpatialGrid;
        private readonly BBIHashSet< Entity< Sim > >     mCondenserScratchpad;
        private readonly Collection< Entity< Sim > >     mAwarenessScratchpad;
        private          Real                            mAwarenessRadius;

        private readonly Action< Entity< Sim > >                            mResetAwarenessMessageDelegate;
        private readonly Action< Entity< Sim >, RTSCollisionLayer >         mInsertNoticeableEntityDelegate;
        private readonly Action< Entity< Sim >, RTSCollisionLayer >         mFindAwarenessesDelegate;
        
        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public override void OnInitialize( EntityProcess< Sim, SimCreationPayload > entityProcess )
        {
            mSpatialGrid.Initialize( default );
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public override void OnShutdown( EntityProcess< Sim, SimCreationPayload > entityProcess )
        {
            mSpatialGrid.Shutdown();
        }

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

            var collisionLayers = globalEntity.GetComponent< RTSCollisionLayerCollection >();
            if( collisionLayers != null == false )
            {
                LogWriter.Simulation.Error.Write( "Collision Layer was null" );
                return;
            }

            var collisionSize2Way = collisionLayers[ RTSCollisionLayer.Size2Way ];
            if( collisionSize2Way != null == false )
            {
                LogWriter.Simulation.Error.Write( "Size2Way Layer was null" );
                return;
            }

            // Recomputed every tick, so config changes take effect on the next process.
            mAwarenessRadius = globalEntity.Attributes().SimConfig.AwarenessRadius + kAwarenessRadiusBuffer;

            mSpatialGrid.CellWidth          = mAwarenessRadius * kSpatialGridCellRatio;
            mSpatialGrid.CellCapacityEstimate = kSpatialCellInitialCapacity;

            // Aligns grid cells to the Size2Way layer's top-left corner so cells line up with map
            // coordinates.
            mSpatialGrid.AlignTo( collisionSize2Way.MapCoordinatesToFloatingPoint( collisionSize2Way.TopLeftCorner ) );

            FindAwarenessesForLayer( entityProcess, RTSCollisionLayer.Size2Way, consistencyRecord );
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        private void FindAwarenessesForLayer( EntityProcess< Sim, SimCreationPayload > entityProcess, RTSCollisionLayer collisionLayer, IConsistencyRecord consistencyRecord )
        {
            var entityDatabase = entityProcess.EntityDatabase;

            // Cleared first so entities from the last tick are not queried again.
            mSpatialGrid.Clear();
            
            // insert noticeable entities into the grid
            entityDatabase.ExecuteQuery( new QueryAllBuilder
                                         {
                                             Operations = new QueryOperation( mInsertNoticeableEntityDelegate, collisionLayer ),
                                         } );

            // find awareness
            entityDatabase.ExecuteQuery( new QueryAllBuilder
                                         {
                                             PreProcessOperations = new QueryOperation( entityProcess.ProcessState.AwarenessEntities[ collisionLayer ], mResetAwarenessMessageDelegate ),
                                             Operations           = new QueryOperation( mFindAwarenessesDelegate, collisionLayer )
                                         },
                                         consistencyRecord );
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        private void InsertNoticeableEntity( Entity< Sim > entity, RTSCollisionLayer collisionLayer )
        {
            var entityLocationData = entity.GetOrAddCurrentOrPreviousEntityState().PositionComponent;
            var entityPosition     = entityLocationData.Position;

            if( !mSpatialGrid.Contains( entityPosition ) )
            {
                return;
            }

            // Only noticeable, enabled entities go in the grid, so only they can be found as
            // others.
            if( !entity.IsNoticeable() || !entity.IsEnabled().IsEnabled )
            {
                return;
            }

            mSpatialGrid.Insert( entity );
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        private void FindAwarenesses( Entity< Sim > entity, RTSCollisionLayer collisionLayer )
        {
            var entityLocationData = entity.GetOrAddCurrentOrPreviousEntityState().PositionComponent;
            var entityPosition     = entityLocationData.Position;

            if( !mSpatialGrid.Contains( entityPosition ) )
            {
                return;
            }

            if( !entity.IsEnabled().IsEnabled )
            {
                return;
            }

            var communicationComponent = entity.GetComponent< EntityAwarenessComponent >();
            if( communicationComponent != null == false )
            {
                return;
            }

            // An entity already holding an awareness message is skipped this tick.
            if( entity.GetComponent< EntityAwarenessMessageComponent >() != null )
            {
                // Already found the awareness for this unit
                return;
            }

            var otherEntitiesWithAwareness = communicationComponent.Awarenesses;

            // Awarenesses are cleared in pre-processing, so this count reflects the current tick.
            if( otherEntitiesWithAwareness.Count >= kMaxAwarenessesPerTick )
            {
                return;
            }

            var results = mAwarenessScratchpad;

            var entityCommanderComponent = entity.GetComponent< OwnerEntityRefComponent< Sim > >();
            var entityCommander          = entityCommanderComponent != null ? entityCommanderComponent.OwnerEntityRef : null;

            var entityGroup = entity.GetComponent<ActivationGroupComponent>();
            
            // Scratchpad is reused across entities; the query result for this entity is what is
            // read below.
            mSpatialGrid.Query( results, entityLocationData.Location, mAwarenessRadius );
            
            var n = results.Count;
            for( var i = 0; i < n; ++i )
            {
                var other = results[ i ];
                // The entity is itself in the grid and must not be aware of itself.
                if( entity == other )
                {
                    continue;
                }

                if( EntityIsAwareOfOther( entity, other, entityCommander, entityGroup ) )
                {
                    var otherData = other.GetOrAddCurrentOrPreviousEntityState().PositionComponent;
                    // Stored as the offset from this entity to the other.
                    var relative  = new EntityRelativePositionData( otherData.Location - entityLocationData.Location );
                    
                    otherEntitiesWithAwareness.Add( other.EntityId, relative );
                }
            }
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        private static void ResetAwarenessMessage( Entity< Sim > entity )
        {
            var communicationComponent = entity.GetComponent< EntityAwarenessComponent >();
            if( communicationComponent != null == false )
            {
                return;
            }

            communicationComponent.Awarenesses.Clear();
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        private bool EntityIsAwareOfOther( Entity< Sim > entity, Entity< Sim > other, Entity< Sim > entityCommander, ActivationGroupComponent entityGroup )
        {
            var otherCommander = other.GetComponent< OwnerEntityRefComponent< Sim > >();
            // Falls back to the owner of the awareness message's source when the other has no
            // owner component.
            otherCommander = otherCommander == null ? other.GetComponent< EntityAwarenessMessageComponent >()?.Source.GetComponent< OwnerEntityRefComponent< Sim > >() : otherCommander;
            
            // Two entities with no commander each do not match, because otherCommander must be
            // non-null.
            var isOwnedBySameCommander = otherCommander != null && otherCommander.OwnerEntityRef == entityCommander;

            var otherGroup = other.GetComponent<ActivationGroupComponent>();
            // A null group on the other never matches, even if this entity also has none.
            var isInSameGroup = otherGroup != null && otherGroup == entityGroup;
            
            var isWarfighterStatusVisibleToFriendlies = other.AttributeValue( MagicNumbers.IsWarfighterStatusVisibleToFriendlies );

            // Same owner, same group, or a visible warfighter status each make the other known.
            return isOwnedBySameCommander || isInSameGroup ||
                   other.HasComponent<WarfighterStatusComponent>() && isWarfighterStatusVisibleToFriendlies.Value;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        void IUse<GameAttributes>.Bind( GameAttributes service )
        {
            service.GameConfiguration.DescriptorAttributeChanged += OnDescriptorAttributeChanged;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        void IUse<GameAttributes>.Unbind( GameAttributes service )
        {
            service.GameConfiguration.DescriptorAttributeChanged -= OnDescriptorAttributeChanged;
        }
    }
}
