using Carbon.Core;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Xunit;

namespace Carbon.Simulation.Tests
{
    public class AiTests
    {
        // An influence map snaps a point outside its grid to the nearest edge cell, and drops a
        // write to a cell outside the grid instead of storing it.
        [Fact]
        public void InfluenceMapClampsPointsToEdgeCellsAndDropsWritesOutsideTheGrid()
        {
            var map = new InfluenceMap<int>(new Name("threat"), 4, 3, (Real)2, Vector2.Zero);

            Assert.Equal(new GridCellID(3, 0), map.GetCellIDForVector(new Vector2((Real)100, (Real)(-5))));
            Assert.Equal(new GridCellID(1, 2), map.GetCellIDForVector(new Vector2((Real)3, (Real)5)));

            map.SetValue(new GridCellID(1, 2), 7);
            map.SetValue(new GridCellID(9, 9), 5);
            Assert.Equal(7, map.GetValue(new Vector2((Real)3, (Real)5)).Value);
            Assert.Equal(0, map.GetValue(new GridCellID(9, 9)).Value);
        }
    }
}
