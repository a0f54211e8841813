// Stands in for the absent engine: the game map, its cell grid and its layers.
using System;
using System.Collections.Generic;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;

namespace Carbon.Core.Map
{
    public sealed class RTSGameMap
    {
        private readonly List<IGridLayer> mLayers = new List<IGridLayer>();

        public RTSGameMap(GridRect gridRect)
        {
            GridRect = gridRect;
        }

        public GridRect GridRect { get; }

        /// <summary>
        /// The map's bounds: the rectangle its grid covers.
        /// </summary>
        public MapBounds GetMapBounds() => new MapBounds(GridRect);

        // The services of the simulation that plays on the map, by type.
        private readonly Dictionary<Type, object> mServices = new Dictionary<Type, object>();

        public void AddService<T>(T service) where T : class => mServices[typeof(T)] = service;

        public T GetService<T>() where T : class => mServices.TryGetValue(typeof(T), out object service) ? (T)service : null;

        // The stand-in map is complete when it is built, so no load ever finishes later.
        public bool IsLoaded => true;
        public event Action<RTSGameMap> OnLoadSuccessEvent { add { } remove { } }

        public PathfindingDataLayer Pathability => GetLayer<PathfindingDataLayer>();
        public PathfindingGridLayer GroundPathfindingGridLayer => Pathability?.GetGridLayer(PathfindingType.Walk);
        public PathfindingGridLayer AirPathfindingGridLayer => Pathability?.GetGridLayer(PathfindingType.Fly);
        public VGGapLayer GroundGapLayer => GroundPathfindingGridLayer?.Gaps;
        public VGGapLayer AirGapLayer => AirPathfindingGridLayer?.Gaps;

        // Null when the map has no layer of that type.
        public T GetLayer<T>() where T : class, IGridLayer
        {
            foreach (IGridLayer layer in mLayers)
            {
                if (layer is T found)
                {
                    return found;
                }
            }
            return null;
        }

        // Replaces the layer of the same type, if any.
        public void SetLayer<T>(T layer) where T : class, IGridLayer
        {
            mLayers.RemoveAll(existing => existing is T);
            mLayers.Add(layer);
        }

        // On the grid and, when the map has pathability, on a cell that walkers can enter.
        public bool IsPositionValid(Vector2 position)
        {
            if (!GridRect.Contains(position))
            {
                return false;
            }
            PathfindingGridLayer ground = GroundPathfindingGridLayer;
            return ground == null || !ground.IsBlocked(GridRect.GetCellID(position));
        }

        // The position itself when valid, else the centre of the nearest cell that walkers can enter; the
        // position pulled onto the grid when there is none.
        public Vector2 FindClosestValidPosition(Vector2 position)
        {
            if (IsPositionValid(position))
            {
                return position;
            }
            Vector2 inside = GridRect.PointInsideClosestTo(position);
            PathfindingGridLayer ground = GroundPathfindingGridLayer;
            if (ground == null)
            {
                return inside;
            }
            GridCellID cell = ground.FindClosestNonBlockedCell(GridRect, GridRect.GetCellID(inside), Real.Zero);
            return cell == GridCellID.None ? inside : GridRect.GetCellCenterPosition(cell);
        }
    }

    public readonly struct MapBounds
    {
        public readonly Carbon.Core.Numerics.Q64.Rect BoundingBox;

        public MapBounds(GridRect gridRect)
        {
            var size = new Carbon.Core.Numerics.Q64.Vector2(gridRect.RightExtent, gridRect.TopExtent);
            BoundingBox = new Carbon.Core.Numerics.Q64.Rect(gridRect.AnchorCorner + size / 2, size);
        }
    }
}
