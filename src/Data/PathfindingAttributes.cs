using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Simulation.Subsystems.Pathfinding;
using Carbon.Core.Utility;
using Carbon.Pipeline;
using LitJson;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Attributes describing an Entity's Pathfinding aspects.
    /// </summary>
    [AttributeType]
    public sealed class PathfindingAttributes : EntityBlueprintElement
    {
        #region Construction
        /// <summary>
        /// Constructs an instance.
        /// </summary>
        public PathfindingAttributes() : base() { }
        #endregion
    }
}
