using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// The projectile's flight: each tick it moves straight towards its target by its speed,
	/// following a tracked target entity while it lives and else flying to where the target was
	/// last seen; when it gets there it arrives, which ends the flight. A projectile with a lifetime
	/// detonates where it is once the lifetime is over.
	/// </summary>
	public sealed class ProjectileFollowingEnemyState : SingletonProjectileStateBase<ProjectileFollowingEnemyState>
	{
		protected override ProjectileStateBase OnTickState
			( Entity<Sim> entity, ProjectileStatePayload payload, Real deltaTime )
		{
			var projectile = entity.GetComponent<ProjectileComponent>();
			var positionComponent = entity.GetComponent<PositionComponent>();
			if ( projectile == null || positionComponent == null )
			{
				return null;
			}

			var target = projectile.Target;
			Entity<Sim> targetEntity = target.TargetIsValid && target.UseTargetEntity ? target.TargetEntity : Entity<Sim>.None;
			if ( targetEntity.IsAlive && projectile.Attributes.TrackingMode == TargetTrackingMode.Tracking )
			{
				projectile.LastKnownTargetPosition = target.TargetPosition;
			}

			projectile.ElapsedTime += deltaTime;
			if ( projectile.Attributes.HasLifetime && projectile.ElapsedTime >= projectile.Attributes.Lifetime )
			{
				payload.EntityProcess.Post( DetonateProjectileEvent<Sim>.GetEvent( entity, positionComponent.Position3, targetEntity ) );
				return null;
			}

			// A 2D arrival test ignores the height between the projectile and its target.
			Vector3 toTarget = projectile.LastKnownTargetPosition - positionComponent.Position3;
			if ( projectile.Attributes.ArrivalTestType == Dimensions.TwoDimensional )
			{
				toTarget = new Vector3( toTarget.X, Real.Zero, toTarget.Z );
			}

			Real distance = toTarget.Magnitude;
			Real step = projectile.Speed * deltaTime;
			positionComponent.PreviousPosition3 = positionComponent.Position3;
			if ( distance <= step )
			{
				positionComponent.Position3 = positionComponent.Position3 + toTarget;
				payload.EntityProcess.Post( ProjectileArrivedEvent<Sim>.GetEvent( entity, positionComponent.Position3, targetEntity ) );
				return null;
			}

			positionComponent.Position3 = positionComponent.Position3 + ( toTarget * ( step / distance ) );
			return this;
		}
	}
}
