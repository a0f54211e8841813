using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// The base of a component that carries a checksum of its own state, taken by whoever sets
    /// that state up (the placement initializer for a building's base state).
    /// </summary>
    public abstract class ChecksumComponent
    {
        public int Checksum { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// The component takes the checksum computed from its state as its own.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void IntegrateChecksum<TComponent>(TComponent component, int checksum) where TComponent : ChecksumComponent
        {
            component.Checksum = checksum;
        }
    }
}
