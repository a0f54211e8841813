/*
 * Level-design object, marked for precaching, that carries a level's terrain grids: cell and tier
 * heights, tier edges, a terrain map, tier levels, and world heights and normals. Each array has
 * an int length and an int address beside it. This pair has the same shape as the two values
 * LevelBinaryChunk.AppendDataChunk returns for an appended chunk. The object also lists placed
 * tier pieces and ramps, which the editor shows through their property metadata.
 */
using Carbon.Attributes;
using Carbon.Simulation.Data;
using Carbon.Levels;
using Carbon.Core.Data;
using Carbon.Core;

namespace Carbon.Simulation.Components.Levels.Design
{
    [AttributeType(PrecacheRequired = true)]
    public class LevelTerrainLayer : ObjectBase
    {
        /// <summary>
        /// The flag is only stored here. The shown LevelDataCompressor methods take compression as
        /// an explicit argument and do not read this flag.
        /// </summary>
        public bool useCompressedArray { get; set; }
        public byte[] CellHeights { get; set; }
        public int CellHeightsBinaryLength { get; set; }
        public int CellHeightsBinaryAddr { get; set; }

        public byte[] TierHeights { get; set; }
        public int TierHeightsBinaryLength { get; set; }
        public int TierHeightsBinaryAddr { get; set; }

        public bool[] TierEdges { get; set; }
        public int TierEdgesBinaryLength { get; set; }
        public int TierEdgesBinaryAddr { get; set; }

        public byte[] TerrainMap { get; set; }
        public int TerrainMapBinaryAddr { get; set; }
        public int TerrainMapBinaryLength { get; set; }

        public byte[] TierLevel { get; set; }
        public int TierLevelBinaryLength { get; set; }
        public int TierLevelBinaryAddr { get; set; }

        /// <summary>
        /// Held as long values. LevelDataCompressor.CompressLongArray and DeCompressLongArray
        /// convert such arrays to gzip bytes and back, using eight bytes per value.
        /// </summary>
        public long[] WorldHeights { get; set; }
        public int WorldHeightsBinaryLength { get; set; }
        public int WorldHeightsBinaryAddr { get; set; }

        public long[] WorldNormals { get; set; }
        public int WorldNormalsBinaryLength { get; set; }
        public int WorldNormalsBinaryAddr { get; set; }

        /// <summary>
        /// Tier pieces
        /// </summary>
        [PropertyMetadata("Placed Tier Pieces", "Level", "Tier pieces")]
        public LevelAttributes.PlaceableTierDescriptor[] PlacedTierPieces { get; set; }

        /// <summary>
        /// Ramps
        /// </summary>
        [PropertyMetadata("Placed Ramps", "Ramps", "Ramps")]
        public RampPlacementAttributes[] PlacedRamps { get; set; }
    }
}
