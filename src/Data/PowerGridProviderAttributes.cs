/*
 * Blueprint data for an entity that provides a power grid, giving the grid's radius in map cells.
 */
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class PowerGridProviderAttributes : EntityBlueprintElement
    {
        #region Fields

        /// <summary>
        /// Starts at 1, so a blueprint that sets no radius gets one cell beyond the center; by the
        /// description's counting, 3 means 3 cells not counting the center.
        /// </summary>
        private int _radius = 1;

        #endregion Fields

        #region Constructors

        public PowerGridProviderAttributes()
        {
        }

        #endregion Constructors

        #region Properties

        [PropertyMetadata(true, "Radius", "Power grid", "The radius of the power grid in cells. e.g 3 = 3 cells in the map not including the center cell.")]
        [ValueRange(MinValue = 0)]
        public int Radius
        {
            get
            {
                return _radius;
            }
            set
            {
                _radius = value;
            }
        }

        #endregion Properties
    }
}
