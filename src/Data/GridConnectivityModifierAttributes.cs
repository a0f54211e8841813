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
        /// <summary>
        /// Flags of <see cref="IgnoreStructure"/> and <see cref="IgnoreAnchor"/>: the buildings of
        /// the same type, and those on the same foundation, that a placement ignores.
        /// </summary>
        public const int kExcludeSameType = 1 << 0;
        public const int kExcludeSameFoundation = 1 << 1;

        /// <summary>
        /// Which buildings on its own construction layer a placement of the entity ignores.
        /// </summary>
        public ExclusionFlags IgnoreStructure { get; set; }

        /// <summary>
        /// Which buildings on the anchored layer a placement of the entity ignores.
        /// </summary>
        public ExclusionFlags IgnoreAnchor { get; set; }

        /// <summary>
        /// A set of the exclusion flags above.
        /// </summary>
        public struct ExclusionFlags
        {
            public int Flags;

            public bool Includes(int flag) => (Flags & flag) == flag;
        }

        #region Construction
        /// <summary>
        /// Constructs an instance.
        /// </summary>
        public GridConnectivityModifierAttributes() : base() { }
        #endregion
    }
}
