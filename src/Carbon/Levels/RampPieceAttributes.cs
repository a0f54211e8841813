/*
 * Describes a ramp piece: its footprint in columns and rows, whether it blocks pathfinding, which
 * set, location and orientation it belongs to, the streamed model for its visuals, and how that
 * art was authored through a climb direction and a geometry offset. It is a data holder derived
 * from ObjectBase, with plain non-inlined accessors and no behaviour.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using static System.Runtime.CompilerServices.MethodImplAttribute;
using static System.Runtime.CompilerServices.MethodImplOptions;
using System.Runtime.CompilerServices;

namespace Carbon.Levels
{
    [AttributeType]
    public sealed class RampPieceAttributes : ObjectBase
    {
        /// <summary>
        /// Backed by int, so Urban is 0 and Natural is 1, and an unset mPieceSet reads as Urban.
        /// </summary>
        public enum RampPieceSet : int
        {
            Urban,
            Natural
        }

        /// <summary>
        /// Left is 0, Right 1 and Center 2, so an unset mPieceLocation reads as Left.
        /// </summary>
        public enum RampPieceLocation : int
        {
            Left,
            Right,
            Center
        }

        /// <summary>
        /// Cardinal is 0 and Diagonal 1, so Cardinal is the default.
        /// </summary>
        public enum RampPieceOrientation : int
        {
            Cardinal,
            Diagonal
        }

        int mWidth;
        /// <summary>
        /// ValueRange records a minimum of 0 as metadata, but the setter itself does no range check
        /// and stores any int.
        /// </summary>
        [PropertyMetadata(true, "Width", "Size", "How many columns make up this ramp piece.")]
        [ValueRange(MinValue = 0)]
        public int Width { [MethodImpl(NoInlining)] get { return mWidth; } [MethodImpl(NoInlining)] set { mWidth = value; } }

        int mHeight;
        [PropertyMetadata(true, "Height", "Size", "How many rows make up this ramp piece. This is the climb direction of the ramp!")]
        [ValueRange(MinValue = 0)]
        public int Height { [MethodImpl(NoInlining)] get { return mHeight; } [MethodImpl(NoInlining)] set { mHeight = value; } }

        /// <summary>
        /// Defaults to false, so a piece blocks nothing unless set.
        /// </summary>
        bool mPathBlocking;

        RampPieceSet mPieceSet;
        RampPieceLocation mPieceLocation;
        RampPieceOrientation mPieceOrientation;

        /// <summary>
        /// Null until assigned. The StreamableAssetTypeProperty attribute names env/biome/ramps as
        /// its asset bundle sub-path.
        /// </summary>
        StreamableAssetDescriptor mRampModel;
        [PropertyMetadata(true, "Ramp Model", "Connectivity", "The visuals for this ramp.")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = "env/biome/ramps")]
        public StreamableAssetDescriptor RampModel { [MethodImpl(NoInlining)] get { return mRampModel; } [MethodImpl(NoInlining)] set { mRampModel = value; } }

        /// <summary>
        /// Initialized to North, so a piece never given a direction reports North. mVisualOffset
        /// likewise starts at the zero vector.
        /// </summary>
        GridCellNeighbour mAuthoredDirection = GridCellNeighbour.North;
        Vector3 mVisualOffset = Vector3.Zero;

        [PropertyMetadata(true, "Path Blocking", "Connectivity", "Does this ramp piece block path finding.")]
        public bool PathBlocking { [MethodImpl(NoInlining)] get { return mPathBlocking; } [MethodImpl(NoInlining)] set { mPathBlocking = value; } }

        [PropertyMetadata(true, "Set", "Connectivity", "")]
        public RampPieceSet PieceSet { [MethodImpl(NoInlining)] get { return mPieceSet; } [MethodImpl(NoInlining)] set { mPieceSet = value; } }

        [PropertyMetadata(true, "Location", "Connectivity", "")]
        public RampPieceLocation PieceLocation { [MethodImpl(NoInlining)] get { return mPieceLocation; } [MethodImpl(NoInlining)] set { mPieceLocation = value; } }

        [PropertyMetadata(true, "Orientation", "Connectivity", "")]
        public RampPieceOrientation PieceOrientation { [MethodImpl(NoInlining)] get { return mPieceOrientation; } [MethodImpl(NoInlining)] set { mPieceOrientation = value; } }

        [PropertyMetadata(true, "Authored Ramp Climb Direction", "Connectivity", "Art can be authored different directions")]
        public GridCellNeighbour AuthoredDirection { [MethodImpl(NoInlining)] get { return mAuthoredDirection; } [MethodImpl(NoInlining)] set { mAuthoredDirection = value; } }

        [PropertyMetadata(true, "Authored geo offset", "Connectivity", "Handle different origins")]
        public Vector3 VisualOffset { [MethodImpl(NoInlining)] get { return mVisualOffset; } [MethodImpl(NoInlining)] set { mVisualOffset = value; } }
    }
}
