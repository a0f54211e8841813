using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// One neighbour cell's height sample in HeightGridLayer's interpolation: Success tells whether
    /// the cell lies inside the grid, KeyHeight is its height (zero unless set).
    /// </summary>
    public struct NeighbourCellHeight
    {
        public readonly bool Success;
        public Real KeyHeight;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NeighbourCellHeight(bool success)
        {
            Success = success;
            KeyHeight = Real.Zero;
        }
    }
}
