/*
 * Pooled external event that carries the commander entity of a player who left the match.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation {
	public class PlayerLeftMatchEvent<TEntity> : ExternalEvent<PlayerLeftMatchEvent<TEntity>> where TEntity : EntityType {
		public Entity<TEntity> CommanderEntity { get; private set; }

		/// <summary>
		/// This event reports false for IsCheckSum.
		/// </summary>
		public override bool IsCheckSum => false;

		/// <summary>
		/// A static constructor in a generic class runs once per closed type, so each TEntity gets
		/// its own pool of 8.
		/// </summary>
		static PlayerLeftMatchEvent() {
			InitializePool(8);
		}

		public override PlayerLeftMatchEvent<TEntity> Clone() {
			return GetEvent(CommanderEntity);
		}

		public static PlayerLeftMatchEvent<TEntity> GetEvent(Entity<TEntity> commanderEntity) {
			PlayerLeftMatchEvent<TEntity> clone = Reserve();
			clone.CommanderEntity = commanderEntity;
			return clone;
		}

		/// <summary>
		/// Release resets the commander to None so a reused event holds no stale entity.
		/// </summary>
		protected override void OnEventReleased() {
			CommanderEntity = Entity<TEntity>.None;
		}
	}
}
