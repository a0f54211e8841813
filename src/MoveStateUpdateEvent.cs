using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pipeline.Execution.Scheduling;
using Carbon.Core.Pipeline.Systems.Tick;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled event that batches entities with their movement states; index i of both collections
    /// describes the same entity.
    /// </summary>
    public class MoveStateUpdateEvent : ExternalEvent<MoveStateUpdateEvent>
    {
        public Collection<Entity<Sim>> Entities => mEntities;
        public Collection<MovementState> MovementStates => mMovementStates;

        /// <summary>
        /// The collections are readonly and reused across pool cycles; they are cleared on release
        /// rather than replaced.
        /// </summary>
        private readonly Collection<Entity<Sim>> mEntities;
        private readonly Collection<MovementState> mMovementStates;

        /// <summary>
        /// Runs once per type and registers that handlers of this event run after the
        /// SteeringSystem, so they see movement states that steering has already updated.
        /// </summary>
        static MoveStateUpdateEvent()
        {
            new Scheduling<SimContext> ( Scheduling<SimContext>.Get( typeof( MoveStateUpdateEvent ) ) ).HandleAfter<SteeringSystem>();
        }

        protected override void OnEventReleased()
        {
            // Both lists are cleared together to keep them the same length.
            mEntities.Clear();
            mMovementStates.Clear();
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public override MoveStateUpdateEvent Clone()
        {
            // Contents are copied into a fresh event's own lists, so the clone does not share
            // collections with the original.
            return GetEvent( mEntities, mMovementStates );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static MoveStateUpdateEvent GetEvent( Entity<Sim> entity, MovementState movementState )
        {
            var evnt                        = Reserve();

            evnt.mEntities.Add( entity );

            evnt.mMovementStates.Add ( movementState );

            return evnt;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static MoveStateUpdateEvent GetEvent( Collection<Entity<Sim>> entities, Collection<MovementState> movementStates )
        {
            var evnt            = Reserve();

            evnt.mEntities.AddRange( entities );
            
            evnt.mMovementStates.AddRange( movementStates );

            return evnt;
        }
    }
}
