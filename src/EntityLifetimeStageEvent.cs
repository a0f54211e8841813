/*
 * Reports that an entity moved from one lifetime stage to another, as a pooled synchronous event.
 * GetEvent stores the entity and both stages in a reserved instance, and release resets them.
 * Unlike the external events beside it, it defines no Clone.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class EntityLifetimeStageEvent<TEntity> : SynchronousEvent<EntityLifetimeStageEvent<TEntity>>
        where TEntity : EntityType
    {
        public Entity<TEntity>  UpdatedEntity { get { return mUpdatedEntity; } private set { mUpdatedEntity = value; } }
        public EntityLifetimeStage  PreviousStage { get { return mPreviousStage; } private set { mPreviousStage = value; } }
        public EntityLifetimeStage  NewStage { get { return mNewStage; } private set { mNewStage = value; } }
        // The names the AI's processors read: the entity and the stage it reached.
        public Entity<TEntity>  Entity => mUpdatedEntity;
        /// <summary>
        /// Stage folds the detailed stage into three values: Shutdown gives Destroyed, other stages
        /// ordered at or after Instantiation give Created, and earlier ones give None. The Shutdown
        /// check comes first, so Shutdown reads as Destroyed wherever it sits in the enum order.
        /// </summary>
        public LifetimeStage  Stage => mNewStage == EntityLifetimeStage.Shutdown ? LifetimeStage.Destroyed : (mNewStage >= EntityLifetimeStage.Instantiation ? LifetimeStage.Created : LifetimeStage.None);

        private Entity<TEntity>     mUpdatedEntity;
        private EntityLifetimeStage mPreviousStage;
        private EntityLifetimeStage mNewStage;

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static EntityLifetimeStageEvent<TEntity> GetEvent( Entity<TEntity> updatedEntity, EntityLifetimeStage prevStage, EntityLifetimeStage newStage )
        {
            EntityLifetimeStageEvent<TEntity> evnt = Reserve();

            evnt.mUpdatedEntity = updatedEntity;
            evnt.mPreviousStage = prevStage;
            evnt.mNewStage = newStage;

            return evnt;
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        protected override void OnEventReleased()
        {
            mUpdatedEntity = null;
            // Both stages reset to None so a released event cannot be mistaken for a real
            // transition.
            mPreviousStage = EntityLifetimeStage.None;
            mNewStage = EntityLifetimeStage.None;
        }
    }
}
