using System.Runtime.CompilerServices;
using Carbon.Core.Pathfinding;

namespace Carbon.Simulation
{
    /// <summary>
    /// The pathfinding look-up this version's spawn action calls: PathfindingSimHelper.cs is the
    /// other version's helper (its types come from tags and controllers this version does not
    /// build) and stays out of the build.
    /// </summary>
    public static class PathfindingSimHelper
    {
        /// <summary>
        /// The grid a blueprint's entities path on. No blueprint of this version names a
        /// pathfinding type, so every blueprint walks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PathfindingGridLayer GetPathfindingGridLayer(EntityBlueprint ebp, PathfindingDataLayer pathfindingData)
        {
            return pathfindingData.GetGridLayer(PathfindingType.Walk);
        }
    }
}
