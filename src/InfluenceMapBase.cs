/*
 * Base for influence maps: a settable name and a grid area that only subclasses can set.
 */
using Carbon.Core;
using Carbon.Core.Grid;

namespace Carbon.Simulation
{
    public abstract class InfluenceMapBase
    {
        public abstract Name Name { get; set; }
        public abstract GridRect GridRect { get; protected set; }
    }
}
