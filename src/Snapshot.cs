/*
 * A commander's record of a spotted entity: an ID, the entity, and a circle of its position and
 * radius.
 */
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using System;

namespace Carbon.Simulation
{
	public struct Snapshot : IEquatable<Snapshot>
	{
		public readonly uint ID;
		public readonly Entity<Sim> Entity;
		public readonly Circle Circle;

		public Snapshot(uint id, Entity<Sim> entity, Circle circle)
		{
			ID = id;
			Entity = entity;
			Circle = circle;
		}

		public bool Equals(Snapshot other)
		{
			return ID == other.ID && Entity.Equals(other.Entity) && Circle.Equals(other.Circle);
		}

		public override bool Equals(object other)
		{
			return other is Snapshot snapshot && Equals(snapshot);
		}

		/// <summary>
		/// Equal snapshots share an ID, so hashing by ID alone agrees with Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return ID.GetHashCode();
		}
	}
}
