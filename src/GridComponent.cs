using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// An entity that keeps its own influence maps, one per map type, which its abilities' areas mark
    /// instead of its team's.
    /// </summary>
    public sealed class GridComponent
    {
        private readonly Dictionary<InfluenceMapType, InfluenceMapBase> mInfluenceMaps = new Dictionary<InfluenceMapType, InfluenceMapBase>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InfluenceMap<T> GetInfluenceMap<T>(InfluenceMapType influenceMapType) where T : struct, System.IEquatable<T>
        {
            return mInfluenceMaps.TryGetValue(influenceMapType, out InfluenceMapBase map) ? map as InfluenceMap<T> : null;
        }
    }
}
