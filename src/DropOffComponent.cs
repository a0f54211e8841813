using System.Runtime.CompilerServices;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Marks a drop-off: a building of a commander where harvesters hand in their cargo, which goes
    /// to that commander's store. The drop-off initializer attaches it from the blueprint's
    /// DropOffAttributes.
    /// </summary>
    public sealed class DropOffComponent : PooledComponentBase<Sim, DropOffComponent>
    {
        public DropOffAttributes Attributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DropOffComponent Reserve(DropOffAttributes attributes)
        {
            DropOffComponent component = PooledComponentBase<Sim, DropOffComponent>.Reserve();
            component.Attributes = attributes;
            return component;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            Attributes = null;
        }
    }
}
