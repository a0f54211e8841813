// Stands in for the absent engine: FNV-1a hash steps that fold a value's bytes into a running hash.
namespace Carbon.Core
{
    public static class FNV1a
    {
        private const int kPrime = 16777619;

        public static int Hash(int hash, int value)
        {
            unchecked
            {
                for (int i = 0; i < 4; i++)
                {
                    hash = (hash ^ ((value >> (i * 8)) & 0xFF)) * kPrime;
                }
                return hash;
            }
        }

        // A missing value folds in one empty step, so it differs from the same hash left as it was.
        public static int Hash(int hash, int? value) => value.HasValue ? Hash(hash, value.Value) : unchecked(hash * kPrime);
    }
}
