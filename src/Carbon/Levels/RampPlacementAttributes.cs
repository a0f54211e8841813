/*
 * Level data that lays out a ramp on the grid as an array of placed pieces. Each piece has an
 * anchor cell, a column width, a descend direction, a referenced piece definition and a hidden
 * flag. PropertyMetadata attributes label and group these for editing, and LitJson serializes
 * them, except Height, which JsonIgnore excludes in both directions. The two static helpers map
 * between grid directions and piece-local directions; both return the direction passed in and
 * leave the piece argument unread.
 */
using LitJson;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Grid;

namespace Carbon.Levels
{
	public sealed class RampPlacementAttributes
	{
		/// <summary>
		/// Constant number of pieces per ramp, public for other code to use. The Pieces setter
		/// accepts an array of any length.
		/// </summary>
		public const int kPiecesPerRamp = 3;

		/// <summary>
		/// Backing array for Pieces. The getter hands out this same array, so element changes made
		/// through it change this object.
		/// </summary>
		private RampPiecePlacement[] pieces;
		/// <summary>
		/// The ramp pieces for this data object.
		/// </summary>
		[PropertyMetadata(true, "Ramp Pieces", "Ramp Data", "Ramp Pieces")]
		public RampPiecePlacement[] Pieces
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return pieces; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { pieces = value; }
		}

		/// <summary>
		/// Converts from absolute grid-space neighbour directions to local (ramp piece) climb directions.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static GridCellNeighbour GridDirectionToClimbDirection(RampPieceAttributes piece, GridCellNeighbour orientation)
		{
			return orientation;
		}

		/// <summary>
		/// Converts from local (ramp piece) descend directions to absolute grid-space neighbour directions.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static GridCellNeighbour DescendDirectionToGridDirection(RampPieceAttributes piece, GridCellNeighbour descendDir)
		{
			return descendDir;
		}

		/// <summary>
		/// The info for each ramp piece.
		/// </summary>
		public class RampPiecePlacement
		{
			/// <summary>
			/// Top-left cell of the piece. Width counts columns from here.
			/// </summary>
			private IntVector2 anchor;
			private int width;
			private GridCellNeighbour descendDirection;
			private Reference<RampPieceAttributes> rampPiece;
			private bool isHidden;
			/// <summary>
			/// The anchor cell for this ramp piece.
			/// </summary>
			[PropertyMetadata(true, "Anchor", "Location", "Anchor cell of the ramp piece (top left corner).")]
			public IntVector2 Anchor
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get { return anchor; }
				[MethodImpl(MethodImplOptions.NoInlining)]
				set { anchor = value; }
			}

			/// <summary>
			/// ValueRange declares a minimum of 1 for tooling, but the setter itself stores
			/// whatever value it is given.
			/// </summary>
			[ValueRange(MinValue = 1)]
			[PropertyMetadata(true, "Width", "Size", "How many columns make up the ramp piece.")]
			public int Width
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get { return width; }
				[MethodImpl(MethodImplOptions.NoInlining)]
				set { width = value; }
			}

			/// <summary>
			/// The JsonIgnore flags cover both serializing and deserializing, so Height never
			/// appears in saved ramp data.
			/// </summary>
			[JsonIgnore(JsonIgnore.Serializing | JsonIgnore.Deserializing)]
			[PropertyMetadata(false, "Height", "Size", "How many rows make up the ramp piece.")]
			public int Height
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get;
			}

			/// <summary>
			/// Grid direction the piece slopes down toward; this is the kind of value
			/// DescendDirectionToGridDirection takes.
			/// </summary>
			[PropertyMetadata(true, "Descend Direction", "Location", "Which direction in the grid is this ramp piece descending towards.")]
			public GridCellNeighbour DescendDirection
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get { return descendDirection; }
				[MethodImpl(MethodImplOptions.NoInlining)]
				set { descendDirection = value; }
			}

			[PropertyMetadata(true, "Ramp Piece", "Ramp Data", "What piece are we placing here.")]
			public Reference<RampPieceAttributes> RampPiece
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get { return rampPiece; }
				[MethodImpl(MethodImplOptions.NoInlining)]
				set { rampPiece = value; }
			}

			[PropertyMetadata(false, "Is Hidden", "Ramp Data", "Determines if the ramp piece is hidden.")]
			public bool IsHidden
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get { return isHidden; }
				[MethodImpl(MethodImplOptions.NoInlining)]
				set { isHidden = value; }
			}
		}
	}
}
