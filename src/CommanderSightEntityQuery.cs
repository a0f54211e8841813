/*
 * Commander sight query for one target: it builds a circle at a given position, widened to the
 * target's largest known radius. It uses that circle to gather nearby entities from the sight
 * grid, and asks a sight checker whether each one sees the target.
 */
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Collections;
using Carbon.Simulation.Data;

namespace Carbon.Simulation {
	public struct CommanderSightEntityQuery<TEntity> : ICommanderSightQuery<TEntity> where TEntity : EntityType {
		private readonly Entity<TEntity> mSpottable;
		private readonly Circle mCircle;

		public CommanderSightEntityQuery (Entity<TEntity> commander, Entity<TEntity> spottable, Vector2 position, bool detectStealth) {
			Commander = commander;
			DetectStealth = detectStealth;
			mSpottable = spottable;
			// Radius stays zero when the target has no buffed shape attributes, so the circle
			// shrinks to a point.
			Real radius = Real.Zero;
			ShapeAttributes shapeAttributes = BuffableHelper.GetBuffedElement<ShapeAttributes, TEntity>(mSpottable);
			if (shapeAttributes != null) {
				radius = shapeAttributes.Radius;
			}
			// A box or an arc reaches beyond the circle's radius: the circle holds the shape its
			// shape initializer gave it, so spotters that see its edge are gathered too.
			ShapeComponent shapeComponent = mSpottable.GetComponent<ShapeComponent>();
			if (shapeComponent != null && shapeComponent.Shape != null && shapeComponent.Shape.Radius > radius) {
				radius = shapeComponent.Shape.Radius;
			}
			// The circle is centred on the position passed in, which need not be the target's
			// current position.
			mCircle = new Circle(position, radius);
		}

		public Entity<TEntity> Commander { get; set; }
		public bool DetectStealth { get; set; }
		public Vector2 Position { get { return mCircle.Center; } }
		public Real Radius { get { return mCircle.Radius; } }
		
		/// <summary>
		/// The result comes entirely from the sight checker's entity-to-target test; this query
		/// adds no extra filter.
		/// </summary>
		public bool CanSee (SightCheckerBase<TEntity> sightChecker, Entity<TEntity> entity) {
			return sightChecker.EntityCanSeeEntity(entity, mSpottable);
		}

		/// <summary>
		/// Gathers candidates near the circle into the caller's collection.
		/// </summary>
		public void GatherItems (SightSpatialGrid<TEntity> commanderSight, Collection<Entity<TEntity>> items) {
			commanderSight.GatherItemsNearCircle(items, mCircle);
		}
	}
}
