// Stands in for the absent engine: the diagnostics profiling helpers, imported with `using static`; none is called.
namespace Carbon.Core.Diagnostics
{
    public static class Profiling { }
}
