/*
 * A grid layer holding one GridSight, made in the constructor and never replaced.
 */
using Carbon.Core.Grid;

namespace Carbon.Simulation
{
    public sealed class SightGridLayer : IGridLayer
    {
        public readonly GridSight GridSight;

        public SightGridLayer()
        {
            GridSight = new GridSight();
        }
    }
}
