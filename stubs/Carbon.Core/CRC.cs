// Stands in for the absent engine: cyclic redundancy checks (CRC-32C, CRC-64/ECMA) and integer hash combining.
using System.Text;

namespace Carbon.Core
{
    public static class CRC32
    {
        public const uint Initial = 0xFFFFFFFF;
        private const uint kPolynomial = 0x82F63B78;
        private static readonly uint[] sTable = MakeTable();

        private static uint[] MakeTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; ++i)
            {
                uint crc = i;
                for (int bit = 0; bit < 8; ++bit)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ kPolynomial : crc >> 1;
                }
                table[i] = crc;
            }
            return table;
        }

        // Continues the register crc over data[offset .. offset + count).
        public static uint CalculateCrc32c(byte[] data, int offset, int count, uint crc)
        {
            for (int i = offset; i < offset + count; ++i)
            {
                crc = sTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }
    }

    public static class CRC
    {
        // The CRC-32C of the first count bytes of data, starting from seed.
        public static uint Calculate(uint seed, int count, byte[] data) => ~CRC32.CalculateCrc32c(data, 0, count, ~seed);
    }

    public static class CRC64
    {
        private const ulong kPolynomial = 0xC96C5795D7870F42;
        private static readonly ulong[] sTable = MakeTable();

        private static ulong[] MakeTable()
        {
            var table = new ulong[256];
            for (ulong i = 0; i < 256; ++i)
            {
                ulong crc = i;
                for (int bit = 0; bit < 8; ++bit)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ kPolynomial : crc >> 1;
                }
                table[i] = crc;
            }
            return table;
        }

        // The CRC-64 of the text's UTF-8 bytes.
        public static ulong ComputeChecksum(string text)
        {
            ulong crc = ulong.MaxValue;
            foreach (byte b in Encoding.UTF8.GetBytes(text ?? string.Empty))
            {
                crc = sTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return ~crc;
        }
    }

    public static class ChecksumCalculator<T>
    {
        public static int Checksum(int value) => Combine(0, value);

        public static int Combine(int checksum, int value) => Core.Checksum.Combine(checksum, value);
    }
}
