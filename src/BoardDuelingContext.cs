using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// An ancestor entity of a duel on a board keeps the influence maps active for it, one per map
    /// type; an entity under it uses these maps instead of its team's.
    /// </summary>
    public sealed class BoardDuelingContext
    {
        private readonly Dictionary<InfluenceMapType, InfluenceMapBase> mActiveMaps = new Dictionary<InfluenceMapType, InfluenceMapBase>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InfluenceMapBase GetActiveMap(InfluenceMapType influenceMapType)
        {
            return mActiveMaps.TryGetValue(influenceMapType, out InfluenceMapBase map) ? map : null;
        }
    }
}
