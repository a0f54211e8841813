/*
 * Sight predicate that decides whether a given sight-giving entity can see one fixed target entity
 * within a sight range. It first applies camouflage rules, then an edge-to-edge distance test
 * against the target's shape.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation {
	public struct CanSeeEntitySimPredicate : ISightSimPredicate {
		private readonly Entity<Sim> mSpottable;

		public CanSeeEntitySimPredicate (Entity<Sim> spottable) {
			mSpottable = spottable;
		}
		
		public Vector2 Position { get { return PositionComponent.GetPosition2(mSpottable); } }

		public bool Invoke (Entity<Sim> entity, Real sightRange) {
			InsideCamouflageComponent spottableInsideCamouflage = mSpottable.GetComponent<InsideCamouflageComponent>(InsideCamouflageComponent.ComponentID);
			// A hidden target in camouflage can only be seen from inside the same camouflage
			// provider. A sight giver with no camouflage component, or with a different provider,
			// fails at once.
			if (spottableInsideCamouflage != null && spottableInsideCamouflage.IsHidden) {
				InsideCamouflageComponent  sightGiverInsideCamouflage = entity.GetComponent<InsideCamouflageComponent>(InsideCamouflageComponent.ComponentID);
				if (sightGiverInsideCamouflage == null || sightGiverInsideCamouflage.CamouflageProviderEntity != spottableInsideCamouflage.CamouflageProviderEntity) {
					return false;
				}
			}

			// Range is measured from the sight giver to the edge of the target's circle, not to
			// its centre.
			Circle shape = Shape.GetShape(mSpottable);
			return DistanceChecks.EdgeToEdge.InRange2D(entity, shape, sightRange);
		}
	}
}
