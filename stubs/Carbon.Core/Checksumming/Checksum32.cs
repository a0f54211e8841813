// Stands in for the absent engine: stable 32-bit checksums folded one value at a time (the same on every machine).
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Checksumming
{
    public static class StableChecksumComputer
    {
        public static readonly int kSeed = Checksum.kSeed;
    }

    public static class Checksum32
    {
        public static int Compute(int value, int checksum)
        {
            Checksum result = checksum;
            result.Add(value);
            return result;
        }

        public static int Compute(long value, int checksum) => Compute((int)(value >> 32), Compute(unchecked((int)value), checksum));

        public static int Compute(Real value, int checksum) => Compute(value.RawValue, checksum);
    }
}
