/*
 * Tells whether a drop-off entity has workers, by finding its owning commander and scanning the
 * resource nodes in that commander's harvesting component.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Phases = Carbon.Core.Pipeline.FixedUpdateGroup.SimulationPhases;
using Systems = Carbon.Core.Pipeline.FixedUpdateGroup.SimulationSystems;
using Carbon.Core.Events;
using Carbon.Attributes;
using Carbon.Assets;
using Carbon.Core.Pipeline;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public static class AIHarvestingHelpers
	{
		public static bool HasAnyWorkers(Entity<Sim> hq)
		{
			var commanderEntity = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(hq);
			var aiHarvestingComponent = commanderEntity.GetComponent(AIHarvestingComponent.ComponentID);
			var nodes = aiHarvestingComponent.ResourceNodes;

			foreach (var resourceNode in nodes)
			{
				if(resourceNode.DropOffEntity == hq)
				{
					// The first node whose drop-off matches decides the answer, so later nodes
					// that share the same drop-off are never checked.
					return resourceNode.AssignedWorkers.Count > 0;
				}
			}

			return false;
		}
	}
}
