/*
 * Converts typed arrays to raw little-endian bytes and to gzip-compressed bytes, and back, for
 * storing level layers. The Binarized methods write each element through a BinaryWriter into a
 * MemoryStream, and the Debinarized methods read elements back with a BinaryReader. The Compress
 * and DeCompress pairs chain those methods with ZipCompress and ZipDecompress, which use
 * GZipStream. GetByteSlice cuts an address and length range out of a larger buffer.
 * SaveCompressBinary writes bytes to a file as given.
 */
using Carbon.Core.Pipeline;
using Carbon.Core.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Carbon.Core;

using Carbon.Core.IO;
namespace Carbon.Simulation.Components.Levels
{
    public static class LevelDataCompressor
    {
        /// <summary>
        /// Writes eight bytes per element, so 3 values give 24 bytes. Disposing the writer also
        /// closes the returned MemoryStream. ToArray still works on a closed MemoryStream, which
        /// the Compress callers rely on, but reading or seeking the stream would throw.
        /// </summary>
        public static MemoryStream BinarizedULongArray(ulong[] array_data)
        {
            var stream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(stream))
            {
                for (long cnt = 0; cnt < array_data.Length; cnt++)
                {
                    binaryWriter.Write(array_data[cnt]);
                }
            }

            return stream;
        }

        /// <summary>
        /// Uses the same layout as BinarizedULongArray, eight bytes per signed value. The returned
        /// stream is likewise already closed.
        /// </summary>
        public static MemoryStream BinarizedLongArray(long[] array_data)
        {
            var stream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(stream))
            {
                for (long cnt = 0; cnt < array_data.Length; cnt++)
                {
                    binaryWriter.Write(array_data[cnt]);
                }
            }

            return stream;
        }

        /// <summary>
        /// BinaryWriter writes one byte per bool, 1 for true and 0 for false, so a 10-element array
        /// becomes 10 bytes. The returned stream is already closed.
        /// </summary>
        public static MemoryStream BinarizedBoolArray(bool[] array_data)
        {
            var stream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(stream))
            {
                for (long cnt = 0; cnt < array_data.Length; cnt++)
                {
                    binaryWriter.Write(array_data[cnt]);
                }
            }

            return stream;
        }

        /// <summary>
        /// Writes binaryData to filePath unchanged; no compression happens in this method. Closing
        /// the writer flushes it before the using block disposes the file stream.
        /// </summary>
        public static void SaveCompressBinary(string filePath, byte[] binaryData)
        {
            using (var writeFile = Carbon.Core.IO.File.OpenWrite(filePath))
            {
                var binaryWriter = new BinaryWriter(writeFile);
                binaryWriter.Write(binaryData);

                binaryWriter.Close();
            }
        }

        /// <summary>
        /// Returns a new array whose size is always length, filled from byteChunk starting at
        /// offset.
        /// </summary>
        public static byte []GetByteSlice(byte []byteChunk, int offset, int length)
        {
            int ActualSliceLength = length;
            byte [] sliceData = null;

            // When the range runs past the end, only the available bytes are copied and the rest
            // of the result stays zero. Example: a 10-byte chunk with offset 6 and length 8 copies
            // 4 bytes into an 8-byte result.
            if (byteChunk.Length < (offset + length))
            {
                ActualSliceLength = byteChunk.Length - offset;
                sliceData = new byte [length];
            }
            
            if (sliceData == null)
            {
                sliceData = new byte [ActualSliceLength];
            }

            // An offset beyond the end of the chunk makes the copy length negative, and Array.Copy
            // throws.
            Array.Copy(byteChunk, offset, sliceData, 0, ActualSliceLength);

            return sliceData;
        }

        /// <summary>
        /// Reads Length / 8 signed values, rounded down, and ignores trailing bytes that do not
        /// fill a whole value. For example, 20 bytes give 2 values. This is the inverse of
        /// BinarizedLongArray.
        /// </summary>
        public static long[] DebinarizedLongArray(byte[] binaryData)
        {
            var readStream = new MemoryStream(binaryData);
            int itemArraySize = binaryData.Length / sizeof(long);

            // The capacity is preset to the exact count so the list never has to grow.
            var rawArrayData = new List<long>(itemArraySize);

            using (var binaryReader = new BinaryReader(readStream))
            {
                for (int cnt = 0; cnt < itemArraySize; cnt++)
                {
                    rawArrayData.Add(binaryReader.ReadInt64());
                }
            }

            return rawArrayData.ToArray();
        }

        /// <summary>
        /// Unsigned counterpart of DebinarizedLongArray; a partial trailing value is dropped in the
        /// same way.
        /// </summary>
        public static ulong[] DebinarizedULongArray(byte[] binaryData)
        {
            var readStream = new MemoryStream(binaryData);
            int itemArraySize = binaryData.Length / sizeof(ulong);

            var rawArrayData = new List<ulong>(itemArraySize);

            using (var binaryReader = new BinaryReader(readStream))
            {
                for (int cnt = 0; cnt < itemArraySize; cnt++)
                {
                    rawArrayData.Add(binaryReader.ReadUInt64());
                }
            }

            return rawArrayData.ToArray();
        }

        /// <summary>
        /// sizeof(bool) is 1, so each byte becomes one value, and ReadBoolean treats any nonzero
        /// byte as true.
        /// </summary>
        public static bool[] DebinarizedBoolArray(byte[] binaryData)
        {
            var readStream = new MemoryStream(binaryData);
            int itemArraySize = binaryData.Length / (sizeof(bool));

            var rawArrayData = new List<bool>(itemArraySize);

            using (var binaryReader = new BinaryReader(readStream))
            {
                for (int cnt = 0; cnt < itemArraySize; cnt++)
                {
                    rawArrayData.Add(binaryReader.ReadBoolean());
                }
            }

            return rawArrayData.ToArray();
        }

        /// <summary>
        /// This method reads eight-byte signed values exactly like DebinarizedLongArray; it does
        /// not produce one value per byte.
        /// </summary>
        public static long[] DebinarizedByteArray(byte[] binaryData)
        {
            var readStream = new MemoryStream(binaryData);
            int itemArraySize = binaryData.Length / sizeof(long);

            var rawArrayData = new List<long>(itemArraySize);

            using (var binaryReader = new BinaryReader(readStream))
            {
                for (int cnt = 0; cnt < itemArraySize; cnt++)
                {
                    rawArrayData.Add(binaryReader.ReadInt64());
                }
            }

            return rawArrayData.ToArray();
        }

        /// <summary>
        /// Gzips the bytes as they are, with no binarizing step.
        /// </summary>
        public static byte[] CompressArray(byte[] RawArray)
        {
            return ZipCompress(RawArray);
        }

        /// <summary>
        /// Turns the array into eight bytes per value, then gzips the result; DeCompressULongArray
        /// reverses both steps.
        /// </summary>
        public static byte[] CompressUlongArray(ulong[] RawArray)
        {
            var byteArray = BinarizedULongArray(RawArray).ToArray();
            return ZipCompress(byteArray);
        }

        public static byte[] CompressLongArray(long[] RawArray)
        {
            var byteArray = BinarizedLongArray(RawArray).ToArray();
            return ZipCompress(byteArray);
        }

        public static byte[] CompressBoolArray(bool[] RawArray)
        {
            var byteArray = BinarizedBoolArray(RawArray).ToArray();
            return ZipCompress(byteArray);
        }

        /// <summary>
        /// With the default false, returns the same array instance, not a copy. Only a true flag
        /// triggers gzip decompression.
        /// </summary>
        public static byte[] DeCompressArray(byte[] compressArray, bool isCompress = false)
        {
            if(isCompress)
            {
                return ZipDecompress(compressArray);
            }

            return compressArray;
        }

        /// <summary>
        /// The input must be gzip data; GZipStream rejects plain bytes with an
        /// InvalidDataException.
        /// </summary>
        public static ulong[] DeCompressULongArray(byte[] compressArray)
        {
            var byteArray = ZipDecompress(compressArray);
            return DebinarizedULongArray(byteArray);
        }

        public static long[] DeCompressLongArray(byte[] compressArray)
        {
            var byteArray = ZipDecompress(compressArray);
            return DebinarizedLongArray(byteArray);
        }

        public static bool[] DeCompressBoolArray(byte[] compressArray)
        {
            var byteArray = ZipDecompress(compressArray);
            return DebinarizedBoolArray(byteArray);
        }

        /// <summary>
        /// Closing the GZipStream before ToArray flushes the last compressed block and the gzip
        /// footer, and without that the output would be incomplete. ToArray still works after this
        /// close, even though it also closed the memory stream.
        /// </summary>
        public static byte[] ZipCompress(byte[] data)
        {
            using (MemoryStream outMemoryStream = new MemoryStream())
            using (GZipStream zipStream = new GZipStream(outMemoryStream, CompressionMode.Compress))
            {
                zipStream.Write(data, 0, data.Length);
                zipStream.Close();
                return outMemoryStream.ToArray();
            }
        }

        /// <summary>
        /// The output size is not known in advance, so CopyTo lets the output memory stream grow as
        /// the data is decompressed.
        /// </summary>
        public static byte[] ZipDecompress(byte[] compressedBuffer)
        {
            using (MemoryStream inMemoryStream = new MemoryStream(compressedBuffer))
                using (MemoryStream outMemoryStream = new MemoryStream())
                    using (GZipStream gzipStream = new GZipStream(inMemoryStream, CompressionMode.Decompress))
                    {
                        gzipStream.CopyTo(outMemoryStream);
                        return outMemoryStream.ToArray();
                    }
        }
    }
}
