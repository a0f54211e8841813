// Stands in for the absent engine: the build the host runs, as replays record it.
namespace Carbon.Core
{
    public static class CarbonProduct
    {
        public static string BuildName => typeof(CarbonProduct).Assembly.GetName().Version.ToString();
    }
}
