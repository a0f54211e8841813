using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled component holding a Stacks count.
    /// </summary>
    public class SilenceComponent: PooledComponentBase<Sim, SilenceComponent>
    {
        /// <summary>
        /// Not reset in OnPoolObjectReleased, so the value carries over to whoever reuses the
        /// instance.
        /// </summary>
        public int Stacks;

        //----------------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
        }
    }
}
