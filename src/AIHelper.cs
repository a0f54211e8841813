using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    using System.Collections.Generic;

    /// <summary>
    /// Places the AI's buildings.
    /// </summary>
    public static class AIHelper
    {
        /// <summary>
        /// The anchor stands out from where it is by the building's radius (along the map's X),
        /// at the nearest place the map allows.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ComputeBuildingPosition(Entity<Sim> anchorEntity, Real radius, Carbon.Core.Map.RTSGameMap rtsGameMap, GameAttributes gameAttributes)
        {
            PositionComponent position = anchorEntity.GetComponent<PositionComponent>();
            if (position == null)
            {
                return;
            }
            Vector2 placed = position.Position2 + new Vector2(radius, Real.Zero);
            position.Position2 = rtsGameMap != null ? rtsGameMap.FindClosestValidPosition(placed) : placed;
        }
    }
}
