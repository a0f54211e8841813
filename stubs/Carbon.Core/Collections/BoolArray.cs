// Stands in for the absent engine: packed arrays of flags.
namespace Carbon.Core.Collections
{
    public struct BoolArray
    {
    }

    public struct BoolArray32
    {
    }
}
