// Stands in for the absent engine: combines hash values; forwards to the running checksum.
namespace Carbon.Core
{
    public static class CarbonHash
    {
        public static int Combine(int a, int b) => Checksum.Combine(a, b);
    }
}
