/*
 * Defines four projectile events, each carrying a projectile entity plus the position, target or
 * collision details of one moment. Every class follows the same cycle: a static GetEvent takes an
 * instance from ReserveInternal and fills all its properties, OnEventReleased resets them to
 * Invalid, None or default, and Clone takes a second instance and copies every property onto it.
 * The setters are private, so only GetEvent and Clone inside each class write the values. A
 * property added to any class has to be set in GetEvent, reset in OnEventReleased and copied in
 * Clone, or a reused or cloned event keeps a stale value.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events.PubSub;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Reports where a projectile detonated and against which entity; GetEvent stores the target
    /// entity without checking whether it is valid.
    /// </summary>
    public class DetonateProjectileEvent<TEntity> : Core.Events.ExternalEvent<DetonateProjectileEvent<TEntity>>
        where TEntity : EntityType
    {
        public Entity<TEntity> ProjectileEntity { [MethodImpl( MethodImplOptions.NoInlining )] get; [MethodImpl( MethodImplOptions.NoInlining )] private set; }
        public Vector3 DetonationPosition { [MethodImpl( MethodImplOptions.NoInlining )] get; [MethodImpl( MethodImplOptions.NoInlining )] private set; }
        public Entity<TEntity> DetonationTargetEntity { [MethodImpl( MethodImplOptions.NoInlining )] get; [MethodImpl( MethodImplOptions.NoInlining )] private set; }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static DetonateProjectileEvent<TEntity> GetEvent( Entity<TEntity> projectileEntity, Vector3 detonationPosition, Entity<TEntity> detonationTargetEntity )
        {
            // The instance may be one used before, so all three properties are overwritten here
            // rather than relying on a fresh object.
            var ev = ReserveInternal();

            ev.ProjectileEntity = projectileEntity;
            ev.DetonationPosition = detonationPosition;
            ev.DetonationTargetEntity = detonationTargetEntity;

            return ev;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        protected override void OnEventReleased()
        {
            // Entities go back to Invalid and the position to the zero vector, so a released event
            // holds no reference to a live entity.
            ProjectileEntity = Entity<TEntity>.Invalid;
            DetonationTargetEntity = Entity<TEntity>.Invalid;
            DetonationPosition = default;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public override DetonateProjectileEvent<TEntity> Clone()
        {
            // Clone reserves its own instance instead of returning this, giving a separate object
            // whose properties match this one's at the time of the call.
            var ev = ReserveInternal();
            ev.ProjectileEntity = ProjectileEntity;
            ev.DetonationPosition = DetonationPosition;
            ev.DetonationTargetEntity = DetonationTargetEntity;
            return ev;
        }
    }

    /// <summary>
    /// Reports that a projectile reached its arrival position, together with the entity it arrived
    /// at.
    /// </summary>
    public class ProjectileArrivedEvent<TEntity> : Core.Events.ExternalEvent<ProjectileArrivedEvent<TEntity>>
        where TEntity : EntityType
    {
        public Entity<TEntity> ProjectileEntity { [MethodImpl( MethodImplOptions.NoInlining )] get; [MethodImpl( MethodImplOptions.NoInlining )] private set; }
        public Vector3 ArrivalPosition { [MethodImpl( MethodImplOptions.NoInlining )] get; [MethodImpl( MethodImplOptions.NoInlining )] private set; }
        public Entity<TEntity> ArrivalTargetEntity { [MethodImpl( MethodImplOptions.NoInlining )] get; [MethodImpl( MethodImplOptions.NoInlining )] private set; }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static ProjectileArrivedEvent<TEntity> GetEvent( Entity<TEntity> projectileEntity, Vector3 arrivalPosition, Entity<TEntity> arrivalTargetEntity )
        {
            var ev = ReserveInternal();

            ev.ProjectileEntity = projectileEntity;
            ev.ArrivalPosition = arrivalPosition;
            ev.ArrivalTargetEntity = arrivalTargetEntity;

            return ev;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        protected override void OnEventReleased()
        {
            // Same reset as the detonation event: both entities Invalid, position default.
            ProjectileEntity = Entity<TEntity>.Invalid;
            ArrivalTargetEntity = Entity<TEntity>.Invalid;
            ArrivalPosition = default;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public override ProjectileArrivedEvent<TEntity> Clone()
        {
            var ev = ReserveInternal();
            ev.ProjectileEntity = ProjectileEntity;
            ev.ArrivalPosition = ArrivalPosition;
            ev.ArrivalTargetEntity = ArrivalTargetEntity;
            return ev;
        }
    }

    /// <summary>
    /// Reports a projectile touching another entity; unlike the other events it carries a fourth
    /// value, the CollisionMoment of the contact.
    /// </summary>
    public class ProjectileCollidedEvent<TEntity> : Core.Events.ExternalEvent<ProjectileCollidedEvent<TEntity>>
        where TEntity : EntityType
    {
        public Entity<TEntity> ProjectileEntity { [MethodImpl( MethodImplOptions.NoInlining )] get; [MethodImpl( MethodImplOptions.NoInlining )] private set; }
        public Entity<TEntity> CollidedWithEntity { [MethodImpl( MethodImplOptions.NoInlining )] get; [MethodImpl( MethodImplOptions.NoInlining )] private set; }
        public Vector3 CollisionPosition { [MethodImpl( MethodImplOptions.NoInlining )] get; [MethodImpl( MethodImplOptions.NoInlining )] private set; }
        public CollisionMoment CollisionType { [MethodImpl( MethodImplOptions.NoInlining )] get; [MethodImpl( MethodImplOptions.NoInlining )] private set; }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static ProjectileCollidedEvent<TEntity> GetEvent( Entity<TEntity> projectileEntity, Entity<TEntity> collidedWithEntity, Vector3 collisionPosition, CollisionMoment collisionType )
        {
            // All four properties are written, including CollisionType, which a reused instance
            // would otherwise keep from its last use.
            var ev = ReserveInternal();

            ev.ProjectileEntity = projectileEntity;
            ev.CollidedWithEntity = collidedWithEntity;
            ev.CollisionPosition = collisionPosition;
            ev.CollisionType = collisionType;

            return ev;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        protected override void OnEventReleased()
        {
            ProjectileEntity = Entity<TEntity>.Invalid;
            CollidedWithEntity = Entity<TEntity>.Invalid;
            CollisionPosition = default;
            // Enter serves as the reset value, so a released event reads as a begin
            // collision.
            CollisionType = CollisionMoment.Enter;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public override ProjectileCollidedEvent<TEntity> Clone()
        {
            // All four properties are copied, CollisionType included, so the clone reports the
            // same moment of contact.
            var ev = ReserveInternal();
            ev.ProjectileEntity = ProjectileEntity;
            ev.CollidedWithEntity = CollidedWithEntity;
            ev.CollisionPosition = CollisionPosition;
            ev.CollisionType = CollisionType;
            return ev;
        }
    }

    /// <summary>
    /// Reports that a projectile was given a new target; the target is a Target&lt;TEntity&gt;
    /// rather than a plain entity.
    /// </summary>
    public class ProjectileTargetChangedEvent<TEntity> : Core.Events.ExternalEvent<ProjectileTargetChangedEvent<TEntity>>
        where TEntity : EntityType
    {
        public Entity<TEntity> ProjectileEntity { [MethodImpl( MethodImplOptions.NoInlining )] get; [MethodImpl( MethodImplOptions.NoInlining )] private set; }
        public Target<TEntity> NewTarget { [MethodImpl( MethodImplOptions.NoInlining )] get; [MethodImpl( MethodImplOptions.NoInlining )] private set; }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static ProjectileTargetChangedEvent<TEntity> GetEvent( Entity<TEntity> projectileEntity, Target<TEntity> newTarget )
        {
            var ev = ReserveInternal();

            ev.ProjectileEntity = projectileEntity;
            ev.NewTarget = newTarget;

            return ev;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        protected override void OnEventReleased()
        {
            ProjectileEntity = Entity<TEntity>.Invalid;
            // NewTarget resets to Target<TEntity>.None, the same empty target other code passes,
            // rather than to default.
            NewTarget = Target<TEntity>.None;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public override ProjectileTargetChangedEvent<TEntity> Clone()
        {
            // Both properties are copied onto a newly reserved instance, leaving this event
            // unchanged.
            var ev = ReserveInternal();
            ev.ProjectileEntity = ProjectileEntity;
            ev.NewTarget = NewTarget;
            return ev;
        }
    }
}
