/*
 * Sets up vertical parabolic motion for a new entity by attaching a pooled component and recording
 * where the entity starts.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation {
	public sealed class VerticalParabolicInitializer {
        public static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
		{
			// The `as` cast leaves Attributes null when the element is not
			// VerticalParabolicAttributes.
			var vertiparabolic = VerticalParabolicComponent.Reserve(attributes as VerticalParabolicAttributes);
			entity.AddComponent(VerticalParabolicComponent.ComponentID, vertiparabolic);
			// Only the start position is set here; TargetPosition stays zero and Initialized stays
			// false.
			Vector3 initialPosition = PositionComponent.GetPosition3(entity);
			vertiparabolic.InitialPosition = initialPosition;
		}
	}
}
