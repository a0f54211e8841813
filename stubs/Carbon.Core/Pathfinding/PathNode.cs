// Stands in for the absent engine: a waypoint of a path, and the outcome of a path search.
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Pathfinding
{
    public readonly struct PathNode
    {
        public readonly Vector2 Position;

        public PathNode(Vector2 position)
        {
            Position = position;
        }
    }

    public readonly struct FindPathResult
    {
        public readonly bool Found;
        public readonly int Cost;

        public FindPathResult(bool found, int cost)
        {
            Found = found;
            Cost = cost;
        }
    }
}
