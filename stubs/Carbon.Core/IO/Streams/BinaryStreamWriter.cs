// Stands in for the absent engine: writes values to a stream in a fixed little-endian byte order.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Network;

namespace Carbon.Core.IO.Streams
{
    public class BinaryStreamWriter
    {
        // A writer without a stream only measures: it counts the bytes it is given.
        private readonly Stream mStream;
        private long mMeasuredLength;

        public BinaryStreamWriter(Stream stream, bool lowEndianVarInt = true)
        {
            // Every value has a fixed width, so the var-int flag changes nothing here.
            mStream = stream;
        }

        public int DataLength
        {
            get { return (int)(mStream != null ? mStream.Length : mMeasuredLength); }
        }

        // Where the next byte goes; without a stream, the count measured so far.
        public long Position
        {
            get { return mStream != null ? mStream.Position : mMeasuredLength; }
            set
            {
                if (mStream != null)
                {
                    mStream.Position = value;
                }
                else
                {
                    mMeasuredLength = value;
                }
            }
        }

        public long Seek(long offset, SeekOrigin origin)
        {
            if (mStream != null)
            {
                return mStream.Seek(offset, origin);
            }
            mMeasuredLength = origin == SeekOrigin.Current ? mMeasuredLength + offset : offset;
            return mMeasuredLength;
        }

        // Back to the first byte; the bytes stay, to be written over.
        public void Reset() => Position = 0;

        public void Truncate()
        {
            if (mStream != null)
            {
                mStream.SetLength(0);
                mStream.Position = 0;
            }
            mMeasuredLength = 0;
        }

        public void WriteBytes(byte[] data)
        {
            WriteBytes(data, 0, data.Length);
        }

        public void WriteBytes(byte[] data, int index, int count)
        {
            WriteSpan(new ReadOnlySpan<byte>(data, index, count));
        }

        public void Write(byte[] data, int count) => WriteBytes(data, 0, count);

        public void WriteMemory(byte[] source, int offset, int count) => WriteBytes(source, offset, count);

        public void Write(uint value, bool littleEndian)
        {
            Span<byte> bytes = stackalloc byte[4];
            if (littleEndian)
            {
                BinaryPrimitives.WriteUInt32LittleEndian(bytes, value);
            }
            else
            {
                BinaryPrimitives.WriteUInt32BigEndian(bytes, value);
            }
            WriteSpan(bytes);
        }

        // Reads back, from the written stream at the current position, an int written here before.
        public void Read(out int value)
        {
            Span<byte> bytes = stackalloc byte[4];
            mStream.ReadExactly(bytes);
            value = BinaryPrimitives.ReadInt32LittleEndian(bytes);
        }

        public void WriteByte(byte value) => WriteSpan(stackalloc byte[1] { value });
        public void WriteBoolean(bool value) => WriteByte(value ? (byte)1 : (byte)0);
        public void WriteFlag(bool value) => WriteBoolean(value);

        public void WriteInt16(short value)
        {
            Span<byte> bytes = stackalloc byte[2];
            BinaryPrimitives.WriteInt16LittleEndian(bytes, value);
            WriteSpan(bytes);
        }

        public void WriteInt32(int value)
        {
            Span<byte> bytes = stackalloc byte[4];
            BinaryPrimitives.WriteInt32LittleEndian(bytes, value);
            WriteSpan(bytes);
        }

        public void WriteUInt32(uint value) => WriteInt32(unchecked((int)value));
        public void WriteInt(int value) => WriteInt32(value);
        public void WriteInt(ref int value) => WriteInt32(value);

        public void WriteUlong(ref ulong value)
        {
            Span<byte> bytes = stackalloc byte[8];
            BinaryPrimitives.WriteUInt64LittleEndian(bytes, value);
            WriteSpan(bytes);
        }

        public void WriteString(string value)
        {
            // A length prefix, then UTF-8; null is written as the empty string.
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            WriteInt32(bytes.Length);
            WriteBytes(bytes);
        }

        public void Write(string value) => WriteString(value);

        public void WriteFixed64(Real value) => Write(value);

        public void WritePlayerID(NetworkPlayerID value) => value.Serialize(this);

        public void WriteEnum<T>(T value) where T : unmanaged, Enum => Write(value);

        public void WriteValue<T>(T value) => Write(value);

        // A handle goes over the wire as its id and generation; lock-step peers give entities the same ones.
        public void WriteEntity<T>(Entity<T> entity) where T : EntityType
        {
            WriteInt32(entity.Id);
            WriteInt32(entity.Generation);
        }

        // A count (-1 for null), then each element as its bytes.
        public void WriteCollection<T>(Collection<T> values)
        {
            if (values == null)
            {
                WriteInt32(-1);
                return;
            }
            WriteInt32(values.Count);
            for (int i = 0; i < values.Count; ++i)
            {
                Write(values[i]);
            }
        }

        public void Write<T>(Collection<T> values) => WriteCollection(values);

        public void WriteEntityCollection<T>(Collection<Entity<T>> values) where T : EntityType
        {
            WriteInt32(values == null ? -1 : values.Count);
            for (int i = 0; values != null && i < values.Count; ++i)
            {
                WriteEntity(values[i]);
            }
        }

        // A value type without references is written as its bytes; the hosts in use are little-endian.
        public void Write<T>(T value)
        {
            if (RuntimeHelpers.IsReferenceOrContainsReferences<T>() || !BitConverter.IsLittleEndian)
            {
                throw new NotSupportedException($"{typeof(T)} cannot be written as raw bytes.");
            }
            WriteSpan(MemoryMarshal.CreateReadOnlySpan(ref System.Runtime.CompilerServices.Unsafe.As<T, byte>(ref value), System.Runtime.CompilerServices.Unsafe.SizeOf<T>()));
        }

        public void WriteObject<T>(T value) => BinaryObjectSerializer.Write(this, value);

        public void WriteObjectCollection<T>(Collection<T> values)
        {
            T[] array = new T[values.Count];
            for (int i = 0; i < array.Length; ++i)
            {
                array[i] = values[i];
            }
            BinaryObjectSerializer.Write(this, array);
        }

        // Nothing is buffered and the stream belongs to the caller, which may have closed it already.
        public void Dispose()
        {
        }

        private void WriteSpan(ReadOnlySpan<byte> bytes)
        {
            if (mStream != null)
            {
                mStream.Write(bytes);
                return;
            }
            mMeasuredLength += bytes.Length;
        }

        // An id goes over the wire as its number; the object it names stays behind.
        public void Write<T>(ID<T> id) => WriteInt32(id.Value);

        public void Write<T>(Entity<T> entity) where T : EntityType => WriteEntity(entity);
    }
}
