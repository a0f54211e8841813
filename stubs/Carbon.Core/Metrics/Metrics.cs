// Stands in for the absent engine: the host's metric counters and measures; none records anything.
namespace Carbon.Core.Metrics
{
    public class Counter
    {
    }

    public class Measure
    {
    }
}
