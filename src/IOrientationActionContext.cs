using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary> Used exclusively for serialization. </summary>
    public interface IOrientationActionContext
    {
        /// <summary>
        /// Orientation carried by an action context so it can be serialized.
        /// </summary>
        Orientation2 Orientation { get; }
    }
}
