using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// The shape an entity takes, given by its shape initializer from the blueprint's shape
    /// attributes; its footprint is what sight and the proximity searches measure (MoverHelper.GetRadius).
    /// </summary>
    public sealed class ShapeComponent
    {
        public Shape Shape { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
