// Stands in for the absent engine: reads back what BinaryStreamWriter wrote, little-endian.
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
    public class BinaryStreamReader
    {
        private readonly Stream mStream;
        private readonly byte[] mBuffer;

        public BinaryStreamReader(Stream stream, bool lowEndianVarInt = true)
        {
            // Every value has a fixed width, so the var-int flag changes nothing here.
            mStream = stream;
        }

        // A reader over its own buffer of the given capacity, filled with PutBytes.
        public BinaryStreamReader(int capacity, Endianness endianness)
        {
            mBuffer = new byte[capacity];
            mStream = new MemoryStream(mBuffer, 0, capacity, true, true);
            mStream.SetLength(0);
        }

        public Stream BaseStream => mStream;
        public long Length => mStream.Length;
        public long Position => mStream.Position;
        public int Capacity => mBuffer != null ? mBuffer.Length : (int)mStream.Length;

        public void SetPosition(long offset, SeekOrigin origin) => mStream.Seek(offset, origin);

        public long Seek(long offset, SeekOrigin origin) => mStream.Seek(offset, origin);

        // Places the bytes at the current position, to be read from there.
        public void PutBytes(byte[] data, int count)
        {
            long position = mStream.Position;
            mStream.SetLength(position + count);
            mStream.Write(data, 0, count);
            mStream.Position = position;
        }

        // Back to the first byte; a length of -1 keeps the stream's length.
        public void Reset(int length)
        {
            if (length >= 0)
            {
                mStream.SetLength(length);
            }
            mStream.Position = 0;
        }

        public void ReadBytes(byte[] destination, int index, int count)
        {
            ReadSpan(new Span<byte>(destination, index, count));
        }

        public void ReadBytes(int count, byte[] destination) => ReadBytes(destination, 0, count);

        public byte ReadByte()
        {
            Span<byte> bytes = stackalloc byte[1];
            ReadSpan(bytes);
            return bytes[0];
        }

        public bool ReadBoolean() => ReadByte() != 0;
        public bool ReadFlag() => ReadBoolean();

        public short ReadInt16()
        {
            Span<byte> bytes = stackalloc byte[2];
            ReadSpan(bytes);
            return BinaryPrimitives.ReadInt16LittleEndian(bytes);
        }

        public int ReadInt32()
        {
            Span<byte> bytes = stackalloc byte[4];
            ReadSpan(bytes);
            return BinaryPrimitives.ReadInt32LittleEndian(bytes);
        }

        public uint ReadUInt32() => unchecked((uint)ReadInt32());
        public int ReadInt() => ReadInt32();

        public ulong ReadULong()
        {
            Span<byte> bytes = stackalloc byte[8];
            ReadSpan(bytes);
            return BinaryPrimitives.ReadUInt64LittleEndian(bytes);
        }

        public string ReadString()
        {
            int length = ReadInt32();
            if (length < 0 || length > Length - Position)
            {
                throw new InvalidDataException($"Invalid string length {length}.");
            }
            byte[] bytes = new byte[length];
            ReadBytes(bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        public Real ReadFixed64() => Read<Real>();

        public Vector3 ReadVector3() => Read<Vector3>();

        public NetworkPlayerID ReadPlayerID()
        {
            NetworkPlayerID value = default;
            value.Deserialize(this);
            return value;
        }

        public T ReadEnum<T>() where T : unmanaged, Enum => Read<T>();

        public T ReadValue<T>() => Read<T>();

        // The handle of that id and generation in the entity system created last: it is that entity
        // while it lives, whether the game made it before the read or makes it after (a replay's commands).
        public Entity<T> ReadEntity<T>() where T : EntityType
        {
            int id = ReadInt32();
            int generation = ReadInt32();
            EntitySystem<T> entities = EntitySystem<T>.sLatest;
            return entities != null ? entities.GetHandle(id, generation) : default;
        }

        // False for a null collection (count -1).
        public bool ReadCollectionSize(out int count)
        {
            count = ReadInt32();
            if (count < -1 || count > Length - Position)
            {
                throw new InvalidDataException($"Invalid collection size {count}.");
            }
            return count >= 0;
        }

        public void ReadCollection<T>(Collection<T> destination)
        {
            destination.Clear();
            if (ReadCollectionSize(out int count))
            {
                for (int i = 0; i < count; ++i)
                {
                    destination.Add(Read<T>());
                }
            }
        }

        public void ReadEntityCollection<T>(Collection<Entity<T>> destination) where T : EntityType
        {
            destination.Clear();
            if (ReadCollectionSize(out int count))
            {
                for (int i = 0; i < count; ++i)
                {
                    destination.Add(ReadEntity<T>());
                }
            }
        }

        public void Read<T>(ref T value) => value = Read<T>();

        public void Read(out int value) => value = ReadInt32();

        public void Read(out uint value) => value = ReadUInt32();

        public void Read(out int[] values, int count)
        {
            values = new int[count];
            for (int i = 0; i < count; ++i)
            {
                values[i] = ReadInt32();
            }
        }

        public void Read(out byte[] bytes, int count)
        {
            bytes = new byte[count];
            ReadBytes(bytes, 0, count);
        }

        public T Read<T>()
        {
            if (RuntimeHelpers.IsReferenceOrContainsReferences<T>() || !BitConverter.IsLittleEndian)
            {
                throw new NotSupportedException($"{typeof(T)} cannot be read as raw bytes.");
            }
            T value = default;
            ReadSpan(MemoryMarshal.CreateSpan(ref System.Runtime.CompilerServices.Unsafe.As<T, byte>(ref value), System.Runtime.CompilerServices.Unsafe.SizeOf<T>()));
            return value;
        }

        public T ReadObject<T>() => (T)BinaryObjectSerializer.Read(this, typeof(T));

        private void ReadSpan(Span<byte> destination)
        {
            int read = 0;
            while (read < destination.Length)
            {
                int n = mStream.Read(destination.Slice(read));
                if (n == 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
        }

        public void Read<T>(ref ID<T> id) => id = new ID<T>(ReadInt32());

        public void Read<T>(ref Entity<T> entity) where T : EntityType => entity = ReadEntity<T>();
    }
}
