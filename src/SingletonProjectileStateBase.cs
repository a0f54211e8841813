/*
 * Gives each derived projectile state type a single Instance built by its static constructor;
 * Enter and Exit are sealed to do nothing, and the checksum part is sealed to 0.
 */
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
	public abstract class SingletonProjectileStateBase<TProjectileState> : ProjectileStateBase
		where TProjectileState : SingletonProjectileStateBase<TProjectileState>, new()
	{
		public static readonly TProjectileState Instance;

		static SingletonProjectileStateBase()
		{
			Instance = new TProjectileState();
		}

		protected SingletonProjectileStateBase() {}

		public sealed override void Enter( Entity<Sim> entity, ProjectileStatePayload payload ) {}

		public sealed override void Exit( Entity<Sim> entity, ProjectileStatePayload payload ) {}

		protected sealed override int OnGetChecksum() => 0;
	}
}
