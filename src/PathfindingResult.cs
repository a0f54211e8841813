/*
 * Pairs an entity with its pathfinding result.
 */
using System;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Pathfinding;

namespace Carbon.Simulation
{
	public struct PathfindingResult: IEquatable<PathfindingResult>
	{
		public Entity<Sim> Entity;
		public FindPathResult Data;


		public PathfindingResult(Entity<Sim> entity, FindPathResult data)
		{
			Entity = entity;
			Data = data;
		}

		/// <summary>
		/// Equality compares only the entity and ignores Data. It is reached only through
		/// IEquatable&lt;PathfindingResult&gt;, because the implementation is explicit.
		/// </summary>
		bool IEquatable<PathfindingResult>.Equals( PathfindingResult other )
		{
			return Entity == other.Entity;
		}
	}
}
