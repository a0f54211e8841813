using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
	/// <summary>
	/// The first projectile state. Its first tick requests component initialization and then always
	/// moves on to following an enemy.
	/// </summary>
	public sealed class UninitializedProjectileState : SingletonProjectileStateBase<UninitializedProjectileState>
	{
		protected override ProjectileStateBase OnTickState
			( Entity<Sim> entity, ProjectileStatePayload payload, Real deltaTime )
		{
			entity.BroadcastExternal( ComponentInitializationRequestEvent<ProjectileComponent>.GetEvent() );
			return ProjectileFollowingEnemyState.Instance;
		}

	}
}
