// Stands in for the absent engine: flood fill over grid cells.
using System.Collections.Generic;
using Carbon.Core.Algorithms;
using Carbon.Core.Collections;

namespace Carbon.Core.Grid
{
    public static class GridAlgorithms
    {
        public sealed class FloodFillFront
        {
            public readonly Collection<GridCellID> Set = new Collection<GridCellID>();

            public void Clear() => Set.Clear();
        }

        public sealed class FloodFillScratchPad
        {
            public readonly FloodFillFront Front = new FloodFillFront();
        }

        // Grows the front from the cells it holds through the four edge neighbours, adding each cell that the
        // predicate accepts; seed cells that the predicate rejects are dropped. Order: breadth first, then
        // north, east, south, west.
        public static void Fill<TPredicate>(in TPredicate predicate, in FloodFillScratchPad scratchPad, FloodFillFront front)
            where TPredicate : IPredicate<GridCellID>
        {
            var visited = new HashSet<GridCellID>();
            var queue = new Queue<GridCellID>();
            foreach (GridCellID seed in front.Set)
            {
                if (visited.Add(seed))
                {
                    queue.Enqueue(seed);
                }
            }
            front.Clear();

            while (queue.Count > 0)
            {
                GridCellID cell = queue.Dequeue();
                if (!predicate.Invoke(cell))
                {
                    continue;
                }
                front.Set.Add(cell);
                Visit(cell.GetNeighborCell(GridCellNeighbour.North), visited, queue);
                Visit(cell.GetNeighborCell(GridCellNeighbour.East), visited, queue);
                Visit(cell.GetNeighborCell(GridCellNeighbour.South), visited, queue);
                Visit(cell.GetNeighborCell(GridCellNeighbour.West), visited, queue);
            }
        }

        private static void Visit(GridCellID cell, HashSet<GridCellID> visited, Queue<GridCellID> queue)
        {
            if (visited.Add(cell))
            {
                queue.Enqueue(cell);
            }
        }
    }
}
