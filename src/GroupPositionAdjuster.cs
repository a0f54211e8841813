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
	/// grid and the height layer come from the map too when it is bound.
	/// </summary>
	public sealed class GroupPositionAdjuster : IUse<GameAttributes>, IUse<RTSGameMap>
	{
		private GlobalMovementAttributes mMovementAttributes;
		private GridRect mGridRect;
		private PathfindingDataLayer mPathfindingDataLayer;
		private HeightGridLayer mHeightLayer;

		void IUse<GameAttributes>.Bind(GameAttributes service)
		{
			this.mMovementAttributes = service.GlobalMovementAttributes;
		}

		void IUse<GameAttributes>.Unbind(GameAttributes service)
		{

		}

		void IUse<RTSGameMap>.Bind(RTSGameMap service)
		{
			this.mGridRect = service.GridRect;
			this.mPathfindingDataLayer = service.Pathability;
			this.mHeightLayer = service.GetLayer<HeightGridLayer>();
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
		/// The search runs on the pathfinding layer matching the mover's kind, so cells it cannot
		/// enter count as blocked.
		/// </summary>
		public Vector2 GetGroupMovementDestination(Entity<Sim> mover, Vector2 moveOrderDestination)
		{
			PositionComponent component = mover.GetComponent<PositionComponent>();
			return GetFirstValidPointAlongLine(component.Position2, moveOrderDestination, PathfindingSimHelper.GetPathfindingGridLayer(mover, this.mPathfindingDataLayer));
		}

		public Vector2 GetFirstValidPointAlongLine(Vector2 baseLocation, Vector2 desiredLocation, PathfindingGridLayer pathfindingGridLayer)
		{
			desiredLocation = desiredLocation.ClosestPointOnLineSegment(baseLocation, desiredLocation);
			Vector2 next = baseLocation;
			if (!IsValidPoint(next, pathfindingGridLayer))
				next = new Vector2((int)baseLocation.X + Real.Half, (int)baseLocation.Y + Real.Half);

			Vector2 direction = (desiredLocation - next).Normalized;
			// Steps along the line until a step lands off the grid or the line ends. The result is
			// capped at 10.03 from the base, or snaps to the desired point once within 0.3 of it
			// (squared 0.09). If walking stops first, the last valid point is returned.
			while (true)
			{
				GridCellID index = this.mGridRect.GetCellID(next);
				Vector2 nextPointAlongLine = pathfindingGridLayer.GetNextPointAlongLine(next, direction, ref index, out var endOfLineReached);
				if (!IsValidPoint(nextPointAlongLine, pathfindingGridLayer))
					break;

				next = nextPointAlongLine;
				if (!endOfLineReached)
				{
					if (!(Vector2.Distance(next, baseLocation) < (Real)10.03f))
						return ConstructValidPointAtDistance(next, baseLocation, (Real)10.03f);

					if (Vector2.SqrDistance(desiredLocation, next) < (Real)0.09f)
						return desiredLocation;
				}
				else
					break;
			}
			return next;

			static Vector2 ConstructValidPointAtDistance(Vector2 tentativeDestination, Vector2 source, Real distanceGoal)
			{
				// Projects exactly 10.03 from the source. That point is kept only when it measures
				// strictly under distanceGoal; otherwise the stepped point is returned.
				Vector2 vector4 = (tentativeDestination - source).Normalized * (Real)10.03f + source;
				if (Vector2.Distance(vector4, source) < distanceGoal)
					return vector4;

				return tentativeDestination;
			}
		}

		private Boolean IsValidPoint(Vector2 location, PathfindingGridLayer pathfindingGridLayer)
		{
			return pathfindingGridLayer.GridRect.Contains(location);
		}
	}
}
