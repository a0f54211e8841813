// Stands in for the absent engine: folds simulation values into a running checksum.
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core
{
    public static class ChecksumBuilder
    {
        // Folds the raw fixed-point bits, identical on every machine, into the checksum so far.
        public static int GetChecksum(Real value, int checksum)
        {
            long raw = value.RawValue;
            return Checksum.Combine(Checksum.Combine(checksum, unchecked((int)raw)), unchecked((int)(raw >> 32)));
        }
    }
}
