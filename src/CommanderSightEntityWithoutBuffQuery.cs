/*
 * Commander sight query for one target that also rules out spotters on which a given buff is
 * active. It gathers entities near a circle and checks sight through a sight checker, in the same
 * way as the plain entity query.
 */
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation {
	public struct CommanderSightEntityWithoutBuffQuery<TEntity> : ICommanderSightQuery<TEntity> where TEntity : EntityType {
		private readonly Entity<TEntity> mSpottable;
		private readonly Circle mCircle;
		private readonly BuffAttributes mBuff;

		public CommanderSightEntityWithoutBuffQuery (Entity<TEntity> commander, Entity<TEntity> spottable, Vector2 position, bool detectStealth, BuffAttributes buff) {
			Commander = commander;
			DetectStealth = detectStealth;
			mSpottable = spottable;
			// Unlike the plain entity query, the radius comes only from buffed shape attributes
			// and is never widened by the shape component. It is zero when those attributes are
			// missing.
			Real radius = Real.Zero;
			ShapeAttributes shapeAttributes = BuffableHelper.GetBuffedElement<ShapeAttributes, TEntity>(mSpottable);
			if (shapeAttributes != null) {
				radius = shapeAttributes.Radius;
			}
			mCircle = new Circle(position, radius);
			mBuff = buff;
		}

		public Entity<TEntity> Commander { get; set; }
		public bool DetectStealth { get; set; }
		public Vector2 Position { get { return mCircle.Center; } }
		public Real Radius { get { return mCircle.Radius; } }

		public bool CanSee (SightCheckerBase<TEntity> sightChecker, Entity<TEntity> entity) {
			bool isEntitySpotted = sightChecker.EntityCanSeeEntity(entity, mSpottable);
			// A spotter with the buff active fails even when the sight checker says it sees the
			// target. For example, spotted true with the buff active gives false.
			bool ispotterBlind = BuffableHelper.IsActiveBuffed(entity, mBuff);
			return isEntitySpotted && !ispotterBlind;
		}

		/// <summary>
		/// Candidates are gathered with the same circle as before; the buff check happens only in
		/// CanSee.
		/// </summary>
		public void GatherItems (SightSpatialGrid<TEntity> commanderSight, Collection<Entity<TEntity>> items) {
			commanderSight.GatherItemsNearCircle(items, mCircle);
		}
	}
}
