/*
 * Builds a payload pairing grid sight modifier attributes with an anchor cell: the constructor
 * copies the foundation grid and the attributes' checksum and leaves the path state modifier at
 * its default.
 */
using Carbon.Core;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public struct GridSightModifierPayload
    {
        public Grid2 Foundation;
        public Grid2Property<GridCellModification> PathStateModifier;
        public int AttributesChecksum;
        public GridCellID Anchor;

        public GridSightModifierPayload(
            GridSightModifierAttributes attributes,
            GridCellID anchor
        )
        {
            Foundation = attributes.Foundation;
            PathStateModifier = default;
            AttributesChecksum = attributes.GetChecksum();
            Anchor = anchor;
        }

        /// <summary>
        /// Combines only the stored attributes checksum and the anchor's hash, so Foundation and
        /// PathStateModifier never change the result.
        /// </summary>
        public int GetChecksum()
        {
            var result = new HashCode();
            result.Append(AttributesChecksum);
            result.Append(Anchor.GetHashCode());
            return result;
        }
    }
}
