/*
 * Each tick, builds lists of nearby entities that an entity is aware of. First a spatial grid is
 * filled with every alive, unsuspended entity that has a position. Next every awareness list is
 * emptied. Then each enabled, positioned entity with an awareness component queries the grid
 * within the awareness radius. It keeps the neighbours that share its commander or its activation
 * group. Because the lists are emptied in a separate pass, entities skipped by the search end the
 * tick with empty lists.
 */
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
        /// Checked once before the search begins; an entity whose list already holds this many gets
        /// no search this tick.
        /// </summary>
        private const int kMaxAwarenessesPerTick = 150;

        private const int kSpatialCellInitialCapacity = 20;
        
        /// <summary>
        /// Added to the movement avoidance radius, so an avoidance radius of 3 gives an awareness
        /// radius of 5.
        /// </summary>
        private static readonly Real kAwarenessRadiusBuffer = new Real( 2 );
        private static readonly Real kSpatialGridCellRatio  = new Real( 2 );

        private readonly SpatialGrid< Entity< Sim > >    mSpatialGrid;
        private readonly Collection< Entity< Sim > >     mAwarenessScratchpad;
        private          Real                            mAwarenessRadius;
        /// <summary>
        /// Set and cleared through the IUse binding; while it is null, DoProcess does nothing.
        /// </summary>
        private          GameAttributes                  mGameAttributes;

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public AwarenessProcessor()
        {
            mSpatialGrid         = new SpatialGrid< Entity< Sim > >();
            // A single reused buffer for grid query results, sized for a typical cell.
            mAwarenessScratchpad = new Collection< Entity< Sim > >( kSpatialCellInitialCapacity );
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public override void OnInitialize( EntityProcess< Sim, SimCreationPayload > entityProcess )
        {
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public override void OnShutdown( EntityProcess< Sim, SimCreationPayload > entityProcess )
        {
            mSpatialGrid.Clear();
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        protected override void DoProcess( EntityProcess< Sim, SimCreationPayload > entityProcess, IConsistencyRecord consistencyRecord )
        {
            var movementAttributes = mGameAttributes?.GlobalMovementAttributes?.Value;
            if( movementAttributes == null )
            {
                // With no movement attributes the tick ends before the grid or any awareness list
                // is touched, so last tick's lists stay as they were.
                return;
            }

            mAwarenessRadius = movementAttributes.AvoidanceAwarenessRadius + kAwarenessRadiusBuffer;

            // Cells are twice the awareness radius wide: an awareness radius of 5 gives 10-unit
            // cells.
            mSpatialGrid.CellWidth          = mAwarenessRadius * kSpatialGridCellRatio;

            // The grid is rebuilt from scratch each tick, so positions always match the current
            // tick.
            mSpatialGrid.Clear();

            // insert noticeable entities into the grid
            foreach( var entity in entityProcess.EntitySystem.Query().HasAll< PositionComponent >() )
            {
                InsertNoticeableEntity( entity );
            }

            // find awareness
            foreach( var entity in entityProcess.EntitySystem.Query().HasAll< AwarenessComponent >() )
            {
                ResetAwarenessMessage( entity );
            }

            foreach( var entity in entityProcess.EntitySystem.Query().HasAll< AwarenessComponent >() )
            {
                FindAwarenesses( entity );
            }
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        private void InsertNoticeableEntity( Entity< Sim > entity )
        {
            // Only enabled (alive, not suspended) entities go in the grid, so only they can be
            // found as others.
            if( !IsEnabled( entity ) )
            {
                return;
            }

            mSpatialGrid.Insert( entity, PositionComponent.GetPosition2( entity ) );
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        private void FindAwarenesses( Entity< Sim > entity )
        {
            // The searching entity must be enabled and positioned; others are found only if they
            // were inserted into the grid.
            if( !IsEnabled( entity ) || !entity.Has< PositionComponent >() )
            {
                return;
            }

            var communicationComponent = entity.Get< AwarenessComponent >();
            if( communicationComponent != null == false )
            {
                return;
            }

            var otherEntitiesWithAwareness = communicationComponent.Awarenesses;

            if( otherEntitiesWithAwareness.Count >= kMaxAwarenessesPerTick )
            {
                return;
            }

            var results = mAwarenessScratchpad;

            // The commander and group are looked up once here and reused for every candidate in
            // the loop.
            var entityCommander = CommanderOwnershipHelper< Sim >.GetCommanderEntityForEntity( entity );

            var entityGroup = entity.GetComponent<ActivationGroupComponent>();
            
            mSpatialGrid.Query( results, PositionComponent.GetPosition2( entity ), mAwarenessRadius );
            
            var n = results.Count;
            for( var i = 0; i < n; ++i )
            {
                var other = results[ i ];
                // The entity is in the grid too, so it shows up in its own query and is skipped
                // here.
                if( entity == other )
                {
                    continue;
                }

                if( EntityIsAwareOfOther( entity, other, entityCommander, entityGroup ) )
                {
                    otherEntitiesWithAwareness.Add( other );
                }
            }
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        private static void ResetAwarenessMessage( Entity< Sim > entity )
        {
            var communicationComponent = entity.GetComponent< AwarenessComponent >();
            if( communicationComponent != null == false )
            {
                return;
            }

            communicationComponent.Awarenesses.Clear();
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        private bool EntityIsAwareOfOther( Entity< Sim > entity, Entity< Sim > other, Entity< Sim > entityCommander, ActivationGroupComponent entityGroup )
        {
            var otherCommander = CommanderOwnershipHelper< Sim >.GetCommanderEntityForEntity( other );

            // Two entities with no commander each do not match, because otherCommander must be
            // a commander.
            var isOwnedBySameCommander = otherCommander != Entity< Sim >.None && otherCommander == entityCommander;

            var otherGroup = other.GetComponent<ActivationGroupComponent>();
            // Groups are compared as the same component instance; an entity with no group matches
            // no one by group.
            var isInSameGroup = otherGroup != null && otherGroup == entityGroup;

            // Same owner or same group each make the other known.
            return isOwnedBySameCommander || isInSameGroup;
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        private static bool IsEnabled( Entity< Sim > entity )
        {
            // Alive and not carrying SuspendedFlag; used both for grid insertion and for
            // searching.
            return entity.IsAlive && !entity.HasComponent< SuspendedFlag >();
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        void IUse<GameAttributes>.Bind( GameAttributes service )
        {
            mGameAttributes = service;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        void IUse<GameAttributes>.Unbind( GameAttributes service )
        {
            mGameAttributes = null;
        }
    }
}
