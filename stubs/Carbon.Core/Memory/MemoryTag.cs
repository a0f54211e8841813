// Stands in for the absent engine: label of the memory budget an allocation counts against.
namespace Carbon.Core.Memory
{
    public enum MemoryTag
    {
        Simulation,
    }
}
