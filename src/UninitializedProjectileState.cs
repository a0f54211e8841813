using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
	/// <summary>
	/// The first projectile state. Its first tick announces the projectile, whose component is
	/// initialized by then, and then always moves on to following an enemy.
	/// </summary>
	public sealed class UninitializedProjectileState : SingletonProjectileStateBase<UninitializedProjectileState>
	{
		protected override ProjectileStateBase OnTickState
			( Entity<Sim> entity, ProjectileStatePayload payload, Real deltaTime )
		{
			payload.EntityProcess.Post( ProjectileCreatedEvent<Sim>.GetEvent( entity, entity.GetComponent<ProjectileComponent>().LaunchingEntity ) );
			return ProjectileFollowingEnemyState.Instance;
		}

	}
}
