using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using System;

namespace Carbon.Simulation
{
	/// <summary>
	/// An entity together with the rectangle it can see.
	/// </summary>
	public struct Observer<TEntity> : IEquatable<Observer<TEntity>> where TEntity : EntityType
	{
		public readonly Entity<TEntity> Entity;
		public readonly Rect SightRect;

		public Observer(Entity<TEntity> entity, Rect sightRect)
		{
			Entity = entity;
			SightRect = sightRect;
		}

		/// <summary>
		/// The observer sees a position inside the circle its sight rect is drawn around: the
		/// rect's centre, with half its width as the radius.
		/// </summary>
		public bool EntityCanSeePosition(Vector2 position)
		{
			Real sightRange = SightRect.Width / 2;
			return (position - SightRect.Center).SqrMagnitude <= sightRange * sightRange;
		}

		public bool Equals(Observer<TEntity> other)
		{
			return Entity.Equals(other.Entity) && SightRect.Equals(other.SightRect);
		}

		public override bool Equals(object other)
		{
			return other is Observer<TEntity> observer && Equals(observer);
		}

		public override int GetHashCode()
		{
			// Hashes only the entity. This is consistent with Equals, which also requires equal
			// entities.
			return Entity.GetHashCode();
		}

		public override string ToString()
		{
			return $"{Entity} {SightRect}";
		}
	}
}
