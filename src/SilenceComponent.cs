using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled component holding a Stacks count.
    /// </summary>
    public class SilenceComponent: PooledComponentBase<Sim, SilenceComponent>
    {
        /// <summary>
        /// Reset in OnPoolObjectReleased, so whoever reuses the instance starts from zero.
        /// </summary>
        public int Stacks;

        //----------------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            Stacks = 0;
        }
    }
}
