/*
 * Sums the population amounts of a collection of entities.
 */
using Carbon.Core.Collections;
using Carbon.Core.Entities;

namespace Carbon.Simulation {
	public static class PopulationHelpers {
		public static int CalculateAllPopulation (Collection<Entity<Sim>> entities) {
			// A null collection gives 0. Entities without a PopulationComponent add nothing, so
			// amounts 2 and 3 plus one entity with no component give 5.
			if (entities == null) {
				return 0;
			}

			int population = 0;

			for (int i = 0; i < entities.Count; i++) {
				var component = entities[i].GetComponent<PopulationComponent>(PopulationComponent.ComponentID);
				
				if (component != null) {
					 population += component.Attributes.Amount;
				}
			}

			return population;
		}
	}
}
