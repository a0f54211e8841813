// Stands in for the absent engine: uniform grid of items by position.
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Collections
{
    public class SpatialGrid<T>
    {
        private readonly Collection<T> mOccupants;
        private readonly Collection<Vector2> mPositions;

        public SpatialGrid(Real cellCapacityCoefficient, int cellInitialCapacity)
        {
            CellCapacityCoefficient = cellCapacityCoefficient;
            mOccupants = new Collection<T>(cellInitialCapacity);
            mPositions = new Collection<Vector2>(cellInitialCapacity);
        }

        public Real CellCapacityCoefficient { get; }

        public void BusyClearAll()
        {
            mOccupants.Clear();
            mPositions.Clear();
        }

        public void UpsertOccupant(T occupant, Vector2 position)
        {
            var index = mOccupants.IndexOf(occupant);
            if (index < 0)
            {
                mOccupants.Add(occupant);
                mPositions.Add(position);
                return;
            }

            mPositions[index] = position;
        }

        // Occupants inside the circle, in insertion order; the querying item itself is included.
        public void FindEligibleNeighbors(T occupant, Circle circle, Collection<T> neighbors)
        {
            var sqrRadius = circle.Radius * circle.Radius;
            for (int i = 0; i < mOccupants.Count; i++)
            {
                if ((mPositions[i] - circle.Center).SqrMagnitude <= sqrRadius)
                {
                    neighbors.Add(mOccupants[i]);
                }
            }
        }
    }
}
