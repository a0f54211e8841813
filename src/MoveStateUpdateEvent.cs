using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled event that batches entities with their movement states; index i of both collections
    /// describes the same entity. Posted once per tick for the movers whose moves were applied, so
    /// its handlers see the states after the moves.
    /// </summary>
    public class MoveStateUpdateEvent : ExternalEvent<MoveStateUpdateEvent>
    {
        public Collection<Entity<Sim>> Entities => mEntities;
        public Collection<MovementStateComponent> MovementStates => mMovementStates;

        /// <summary>
        /// The collections are readonly and reused across pool cycles; they are cleared on release
        /// rather than replaced.
        /// </summary>
        private readonly Collection<Entity<Sim>> mEntities = new Collection<Entity<Sim>>();
        private readonly Collection<MovementStateComponent> mMovementStates = new Collection<MovementStateComponent>();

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
        public static MoveStateUpdateEvent GetEvent( Entity<Sim> entity, MovementStateComponent movementState )
        {
            var evnt                        = Reserve();

            evnt.mEntities.Add( entity );

            evnt.mMovementStates.Add ( movementState );

            return evnt;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static MoveStateUpdateEvent GetEvent( Collection<Entity<Sim>> entities, Collection<MovementStateComponent> movementStates )
        {
            var evnt            = Reserve();

            evnt.mEntities.AddRange( entities );
            
            evnt.mMovementStates.AddRange( movementStates );

            return evnt;
        }
    }
}
