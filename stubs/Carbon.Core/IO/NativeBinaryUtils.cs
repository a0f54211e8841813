// Stands in for the absent engine: block copies between byte buffers.
using System;

namespace Carbon.Core.IO
{
    public static class NativeBinaryUtils
    {
        public static void FastBlit(byte[] source, int sourceOffset, byte[] destination, int destinationOffset, int count)
        {
            Buffer.BlockCopy(source, sourceOffset, destination, destinationOffset, count);
        }

        public static void ReadUnsignedBytes(byte[] source, int sourceOffset, byte[] destination, int count)
        {
            Buffer.BlockCopy(source, sourceOffset, destination, 0, count);
        }
    }
}
