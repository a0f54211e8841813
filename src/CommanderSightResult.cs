/*
 * Carries an observing entity with two flags: whether it can see a position and whether it can
 * detect stealth.
 */
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
	public struct CommanderSightResult<TEntity> where TEntity : EntityType
	{
		/// <summary>
		/// Failure is the all-default value, with a default observing entity and both flags false.
		/// </summary>
		public static readonly CommanderSightResult<TEntity> Failure;

		public readonly Entity<TEntity> ObservingEntity;
		public readonly bool CanSee;
		public readonly bool CanDetectStealth;

		static CommanderSightResult()
		{
			Failure = new CommanderSightResult<TEntity>();
		}

		public CommanderSightResult(Entity<TEntity> observingEntity, bool canSeePosition, bool canDetectStealth)
		{
			ObservingEntity = observingEntity;
			CanSee = canSeePosition;
			CanDetectStealth = canDetectStealth;
		}
	}
}
