using Carbon.Core.Algorithms;
using Carbon.Core.Grid;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Accepts cells whose height equals the height of the cell given at construction.
    /// </summary>
    public struct SameHeightPredicate : IPredicate< GridCellID >
    {
        private readonly HeightGridLayer mHeightGridLayer;
        private readonly ushort          mInitialHeight;

        [MethodImpl( MethodImplOptions.NoInlining )]
        public SameHeightPredicate( HeightGridLayer heightLayer, GridCellID initialCell )
        {
            mHeightGridLayer = heightLayer;

            // The height tier of the initial cell is read once and kept.
            mInitialHeight = mHeightGridLayer.HeightTier[ initialCell ];
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public bool Invoke( GridCellID id )
        {
            // A cell is level with the initial one when its height tier is the same.
            var isLevel = mHeightGridLayer.HeightTier[ id ] == mInitialHeight;

            return isLevel;
        }
    }
}
