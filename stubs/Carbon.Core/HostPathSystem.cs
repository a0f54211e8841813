// Stands in for the absent engine: marks file paths of the host's file system (Path<HostPathSystem>).
namespace Carbon.Core
{
    public readonly struct HostPathSystem
    {
    }
}
