using System;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Takes movement attributes from GameAttributes and the pathfinding layer from the map. The
	/// height layer comes from TacticalAttackData when the map is bound.
	/// </summary>
	public sealed class GroupPositionAdjuster : IUse<GameAttributes>, IUse<RTSGameMap>
	{
		private GlobalMovementAttributes mMovementAttributes;
		private GridRect mGridRect;
		private PathfindingDataLayer mPathfindingDataLayer;
		private HeightGridLayer mHeightLayer;

		void IUse<GameAttributes>.Bind(GameAttributes service)
		{
			this.mMovementAttributes = service.MovementAttributes;
		}

		void IUse<GameAttributes>.Unbind(GameAttributes service)
		{

		}

		void IUse<RTSGameMap>.Bind(RTSGameMap service)
		{
			this.mPathfindingDataLayer = service.PathfindingLayer;
			this.mHeightLayer = Services.Resolve<TacticalAttackData>().MaxHeightLayer;
		}

		void IUse<RTSGameMap>.Unbind(RTSGameMap service)
		{
		}

		public Vector3 AdjustMember(Entity<Sim> member, Vector3 groupDesiredLocation, Boolean unitPathfinds)
		{
			return new Vector3(0, 0, 0);
		}

		public Vector2 AdjustMember(Entity<Sim> member, Vector2 groupDesiredLocation, Boolean unitPathfinds)
		{
			Vector2 vector = groupDesiredLocation;

			return vector;
		}

		/// <summary>
		/// The search runs on the pathfinding layer matching the mover's clearance, so narrow gaps
		/// count as blocked for larger units.
		/// </summary>
		public Vector2 GetGroupMovementDestination(Entity<Sim> mover, Vector2 moveOrderDestination)
		{
			UnitComponent component = mover.GetComponent<UnitComponent>();
			return GetFirstValidPointAlongLine(component.Position.XZ, moveOrderDestination, this.mPathfindingDataLayer.GetGridLayerWithClearance(component.Clearance));
		}

		public Vector2 GetFirstValidPointAlongLine(Vector2 baseLocation, Vector2 desiredLocation, PathfindingGridLayer pathfindingGridLayer)
		{
			desiredLocation = desiredLocation.ClosestPointOnLineSegment(baseLocation, desiredLocation);
			Vector2 next = baseLocation;
			if (!IsValidPoint(next, pathfindingGridLayer))
				next = new Vector2(baseLocation.X.FloorToInt() + 0.5f, baseLocation.Y.FloorToInt() + 0.5f);

			Vector2 direction = (desiredLocation - next).Normalized;
			// Steps along the line until a step lands off the grid or the line ends. The result is
			// capped at 10.03 from the base, or snaps to the desired point once within 0.3 of it
			// (squared 0.09). If walking stops first, the base location is returned.
			while (true)
			{
				GridIndex index = this.mGridRect.GetIndex(next);
				Vector2 nextPointAlongLine = pathfindingGridLayer.GetNextPointAlongLine(next, direction, ref index, out var endOfLineReached);
				if (!IsValidPoint(nextPointAlongLine, pathfindingGridLayer))
					break;

				next = nextPointAlongLine;
				if (!endOfLineReached)
				{
					if (!(next.DistanceToPoint(baseLocation) < 10.03f))
						return ConstructValidPointAtDistance(next, baseLocation, 10.03f);

					if (desiredLocation.SqrDistanceToPoint(next) < 0.09f)
						return desiredLocation;
				}
				else
					break;
			}
			return baseLocation;

			static Vector2 ConstructValidPointAtDistance(Vector2 tentativeDestination, Vector2 source, Real distanceGoal)
			{
				// Projects exactly 10.03 from the source. That point is kept only when it measures
				// strictly under distanceGoal; otherwise the stepped point is returned.
				Vector2 vector4 = (tentativeDestination - source).Normalized * 10.03f + source;
				if (vector4.DistanceToPoint(source) < distanceGoal)
					return vector4;

				return tentativeDestination;
			}
		}

		private Boolean IsValidPoint(Vector2 location, PathfindingGridLayer pathfindingGridLayer)
		{
			return pathfindingGridLayer.HasIndex(location);
		}
	}
}
