/*
 * Sets up an ability influence map over the playable area, with a grid four times finer than the
 * given grid rect on each axis.
 */
using Carbon.Core;
using Carbon.Core.Grid;
using Carbon.Core.HashFunctions;
using Carbon.Core.Map;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Math;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Map = Carbon.Core.Grid.Map2D<int>;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public static class AIAbilityHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitialiseAbilityInfluenceMap(InfluenceMap<int> influenceMap, IntRect playableArea, GridRect gridRect, Real radius, Name name)
        {
            // For a 10 by 8 grid rect the map gets 40 by 32 cells; the lambda passed in returns
            // true for every input, so it excludes nothing.
            influenceMap.Initialize(playableArea, new Vector2Int(gridRect.Size.X * 4, gridRect.Size.Y * 4), CellSplitMode.Permissive, radius, (x, y, z) => true, name);
        }
    }
}
