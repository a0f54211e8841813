// Stands in for the absent engine: folds simulation values into a running checksum.
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core
{
    public struct ChecksumBuilder
    {
        private int mChecksum;

        // Folds the raw fixed-point bits, identical on every machine, into the checksum so far.
        public static int GetChecksum(Real value, int checksum)
        {
            long raw = value.RawValue;
            return Checksum.Combine(Checksum.Combine(checksum, unchecked((int)raw)), unchecked((int)(raw >> 32)));
        }

        // A builder that starts from nothing folded in.
        public static ChecksumBuilder Create() => new ChecksumBuilder();

        // Folds one value into the running checksum, in the order given.
        public void Add(int value) => mChecksum = Checksum.Combine(mChecksum, value);

        public int ToChecksum() => mChecksum;
    }
}
