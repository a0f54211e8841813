// Stands in for the absent engine: the map's pathability, one blocking grid per kind of mover.
using Carbon.Core.Grid;

namespace Carbon.Core.Pathfinding
{
    public enum PathfindingType
    {
        None,
        Walk,
        Fly,
        Gate,
        Wall
    }

    public sealed class PathfindingDataLayer : IGridLayer
    {
        private readonly PathfindingGridLayer[] mGridLayers;

        public PathfindingDataLayer(GridRect gridRect)
        {
            mGridLayers = new PathfindingGridLayer[(int)PathfindingType.Wall + 1];
            for (int i = (int)PathfindingType.Walk; i < mGridLayers.Length; ++i)
            {
                mGridLayers[i] = new PathfindingGridLayer(gridRect);
            }
        }

        // Null for PathfindingType.None.
        public PathfindingGridLayer GetGridLayer(PathfindingType type) => mGridLayers[(int)type];
    }
}
