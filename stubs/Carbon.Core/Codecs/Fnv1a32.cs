// Stands in for the absent engine: the 32-bit FNV-1a hash, continued over a value's bytes (little-endian).
namespace Carbon.Core.Codecs
{
    public readonly struct ByteView
    {
        public ByteView(long value)
        {
            Value = value;
            Length = sizeof(long);
        }

        public ByteView(uint value)
        {
            Value = value;
            Length = sizeof(uint);
        }

        public long Value { get; }

        public int Length { get; }
    }

    public static class Fnv1a32
    {
        private const uint kOffset = 2166136261;
        private const uint kPrime = 16777619;

        public static int Continue(ByteView bytes, int hash = unchecked((int)kOffset))
        {
            uint value = unchecked((uint)hash);
            for (int i = 0; i < bytes.Length; ++i)
            {
                value = unchecked((value ^ (byte)(bytes.Value >> (8 * i))) * kPrime);
            }
            return unchecked((int)value);
        }

        public static int Continue(uint value, int hash = unchecked((int)kOffset)) => Continue(new ByteView(value), hash);
    }
}
