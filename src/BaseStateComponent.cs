using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// A placed building's base state (PlacementInitializer): where it stands, its angle and
    /// scale, its blueprint's building state and its animation state, with a checksum of the
    /// state it was placed in.
    /// </summary>
    public sealed class BaseStateComponent : ChecksumComponent
    {
        public Vector2 Position { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// The heading in degrees, as the entity's orientation gives it.
        /// </summary>
        public Real Angle { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public Vector2 Scale { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// The size of the scale, which stands for it in the checksum.
        /// </summary>
        public Real Magnitude
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Scale.Magnitude; }
        }

        public BuildingState BuildingState { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public AnimationState AnimationState { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
