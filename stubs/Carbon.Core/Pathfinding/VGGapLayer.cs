// Stands in for the absent engine: the gaps between obstacles that a pathfinding layer keeps; the stand-in
// records none.
namespace Carbon.Core.Pathfinding
{
    public sealed class VGGapLayer
    {
    }

    public readonly struct VGGap
    {
    }
}
