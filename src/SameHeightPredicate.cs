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

            // The read callback can only write into a passed state object, so a box carries the
            // height back out.
            var initialHeight = new StrongBox< ushort >();
            mHeightGridLayer.ReadCellComponentData( initialCell, initialHeight, ( box, heightData ) => box.Value = heightData.Height );
            mInitialHeight = initialHeight.Value;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public bool Invoke( GridCellID id )
        {
            // Defaults to true, so a cell whose data read never calls back counts as level.
            var isLevel = new StrongBox< bool >( true );

            mHeightGridLayer.ReadCellComponentData( id, ( isLevel, mInitialHeight ), ( data, heightData ) => data.isLevel.Value = data.mInitialHeight == heightData.Height );

            return isLevel.Value;
        }
    }
}
