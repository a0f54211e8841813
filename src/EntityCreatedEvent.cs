/*
 * Announces a newly made entity, with a label for debugging, as a pooled external event that other
 * systems can handle. GetEvent fills a reserved instance with both values. Clone reserves a fresh
 * instance through GetEvent with the same entity and label, and release nulls both, so a reused
 * instance carries neither.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// The entity created event is sent whenever an entity is created so that other systems can act on that information.
    /// </summary>
    public class EntityCreatedEvent<TEntity> : ExternalEvent<EntityCreatedEvent<TEntity>>
        where TEntity : EntityType
    {
        public Entity<TEntity>  CreatedEntity { get { return mCreatedEntity; } private set { mCreatedEntity = value; } }
        public string           CreatedEntityDebugLabel { get { return mCreatedEntityDebugLabel; } private set { mCreatedEntityDebugLabel = value; } }

        private Entity<TEntity> mCreatedEntity;
        private string          mCreatedEntityDebugLabel;


        [MethodImpl( MethodImplOptions.NoInlining )]
        public static EntityCreatedEvent<TEntity> GetEvent( Entity<TEntity> entity, string debugLabel )
        {
            EntityCreatedEvent<TEntity> evnt = Reserve();

            evnt.mCreatedEntity =      entity;
            // The label is stored as given, null included, and Clone copies it along with the
            // entity.
            evnt.mCreatedEntityDebugLabel = debugLabel;
            return evnt;
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        public override EntityCreatedEvent<TEntity> Clone()
        {
            return GetEvent( mCreatedEntity, mCreatedEntityDebugLabel );
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        protected override void OnEventReleased()
        {
            mCreatedEntity = null;
            mCreatedEntityDebugLabel = null;
        }
    }
}
