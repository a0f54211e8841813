/*
 * Static queries over Commander components. The two system-wide checks scan every entity carrying
 * a Commander component and return true on the first match. They return false when the entity
 * system is null or nothing matches. The single-entity check inspects one commander directly.
 */
using Carbon.Core.Entities;
using Carbon.Network;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public static class CommanderHelper<TEntity>
		where TEntity : EntityType
	{
		public static bool IsAnyObserverInGame(EntitySystem<TEntity> entitySystem)
		{
			if (entitySystem != null)
			{
				var query = entitySystem.Query().Has(Commander<TEntity>.ComponentID);
				foreach (var entity in query)
				{
					var commander = entity.GetComponent(Commander<TEntity>.ComponentID);
					if (commander.PlayerType == PlayerType.Observer)
					{
						return true;
					}
				}
			}

			return false;
		}

		public static bool IsObserver(EntitySystem<TEntity> entitySystem, NetworkPlayerID playerID)
		{
			if (entitySystem != null)
			{
				var query = entitySystem.Query().Has(Commander<TEntity>.ComponentID);
				foreach (var entity in query)
				{
					var commander = entity.GetComponent(Commander<TEntity>.ComponentID);
					// The network ID and the observer player type must both match, so a matching
					// ID with another player type does not end the scan.
					if (commander.NetworkID == playerID && commander.PlayerType == PlayerType.Observer)
					{
						return true;
					}
				}
			}

			return false;
		}

		public static bool IsObserver(Entity<TEntity> commanderEntity)
		{
			var commander = commanderEntity.GetComponent(Commander<TEntity>.ComponentID);
			return commander != null && commander.PlayerType == PlayerType.Observer;
		}
	}
}
