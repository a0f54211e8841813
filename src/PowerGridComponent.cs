using System.Runtime.CompilerServices;
using Carbon.Core.Algorithms;
using Carbon.Core.Grid;
using Carbon.Core.Pipeline;

namespace Carbon.Simulation
{
    /// <summary>
    ///     Contains the runtime data associated to the power grid.
    /// </summary>
    public sealed class PowerGridComponent : PooledComponentBase<Sim, PowerGridComponent>
    {
        /// <summary>
        /// Initial capacity for the powered-cell storage.
        /// </summary>
        public const int kInitialCapacity = 20000;

        /// <summary>
        ///     Since all of the PowerGridProviderEntities register an event which then will modify this
        ///     no need for individual locks - already exclusive all along
        /// </summary>
        public Grid2SparseProperty<int> PoweredCells;

        const int kDefaultPowerForGridCell = 0;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
        }
    }
}
