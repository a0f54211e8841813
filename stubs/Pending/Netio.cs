// Stands in for the absent engine. temporary; replaced by the core parts at merge.
namespace Carbon.Core
{
    public struct Path<TPathSystem>
    {
    }
}
