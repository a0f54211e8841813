/*
 * Sight predicate that lets an entity spot a target only if the target is already spotted in fog
 * of war by that entity's commander, and then only within sight range, edge to edge.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation {
	public struct CanSpotEntitySimPredicate : ISightSimPredicate {
		private readonly Entity<Sim> mSpottable;

		public CanSpotEntitySimPredicate (Entity<Sim> spottable) {
			mSpottable = spottable;
		}
		
		public Vector2 Position { get { return PositionComponent.GetPosition2(mSpottable); } }

		public bool Invoke (Entity<Sim> entity, Real sightRange) {
			// The owning commander is looked up for each sight giver, so givers under different
			// commanders can get different answers for the same target.
			Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity);
			if (FogOfWarHelper.EntityIsSpottedByCommander<Sim, FogOfWarComponent>(mSpottable, commander) == false) {
				return false;
			}

			Circle shape = Shape.GetShape(mSpottable);
			return DistanceChecks.EdgeToEdge.InRange2D(entity, shape, sightRange);
		}
	}
}
