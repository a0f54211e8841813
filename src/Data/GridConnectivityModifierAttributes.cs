using System;
using Carbon.Core.Simulation.Subsystems.Pathfinding;
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Grid connectivity modifier for Environment Entity attributes definition.
    /// </summary>
    [AttributeType]
    public sealed class GridConnectivityModifierAttributes : GridModifierAttributesBase
    {
        #region Construction
        /// <summary>
        /// Constructs an instance.
        /// </summary>
        public GridConnectivityModifierAttributes() : base() { }
        #endregion
    }
}
