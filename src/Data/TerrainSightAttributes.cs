using System.Runtime.CompilerServices;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// The terrain's part in sight: an observer looks from its height tier raised by the boost.
    /// </summary>
    public sealed class TerrainSightAttributes
    {
        [PropertyMetadata(false, "Sight Boost Tiers", "Terrain", "How many height tiers above its own an observer sees onto.")]
        public ushort SightBoostTiers { get; set; }

        /// <summary>
        /// The height tier an observer standing on the given tier sees onto.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ushort BoostTerrainLevel(ushort heightTier)
        {
            return (ushort)(heightTier + SightBoostTiers);
        }
    }
}
