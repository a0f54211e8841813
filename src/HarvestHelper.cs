/*
 * Static helper, generic over an entity type and a harvester component type that derives from
 * HarvesterComponentBase and has a parameterless constructor.
 */
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
	public static class HarvestHelper
	{
		public static void UpdateHarvesterCurrentNode<TEntity, TComponent>(Entity<TEntity> harvester, Entity<TEntity> newNode)
			where TEntity : EntityType
			where TComponent : HarvesterComponentBase<TEntity, TComponent>, new()
		{
		}
	}
}
