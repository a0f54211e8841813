using Carbon.Core.Events;
using Carbon.Core.Entities;
using Carbon.Simulation.Common.Components.Internal;

namespace Carbon.Simulation
{
    /// <summary>
    /// This event is dispatched from: <see cref="ProjectileLaunchSystem{Sim}"/> .
    /// <para/>The systems that subscribe to respond to this event:
    /// </summary>
    public class ProjectileCreatedEvent<TEntity> : ExternalEvent<ProjectileCreatedEvent<TEntity>> where TEntity : EntityType
    {
        /// <summary>
        /// This is the entity containing the projectile data such as weapon data and projectile components.
        /// </summary>
        public Entity<TEntity> ProjectileEntity { get; private set; }

        /// <summary>
        /// This is the entity which is creating a projectile, and we will pass along the faction color.
        /// </summary>
        public Entity<TEntity> LaunchingEntity { get; private set; }

        /// <summary>
        /// Clone takes a fresh instance from the pool; both entity handles are copied over.
        /// </summary>
        public override ProjectileCreatedEvent<TEntity> Clone()
        {
            return GetEvent(ProjectileEntity, LaunchingEntity);
        }

        public static ProjectileCreatedEvent<TEntity> GetEvent(Entity<TEntity> projectileEntity, Entity<TEntity> launchingEntity)
        {
            var result = Reserve();
            result.ProjectileEntity = projectileEntity;
            result.LaunchingEntity = launchingEntity;

            return result;
        }

        /// <summary>
        /// Clears the handles so an instance back in the pool holds no entity.
        /// </summary>
        protected override void OnEventReleased()
        {
            ProjectileEntity = default(Entity<TEntity>);
            LaunchingEntity = default(Entity<TEntity>);
        }
    }
}
