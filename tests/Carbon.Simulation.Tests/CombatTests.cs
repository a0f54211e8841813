/*
 * Writes a Target to a memory stream with the binary writer and reads it back with the binary
 * reader. It checks that a position target and an entity target, each with an offset, read back
 * equal, and that the position target reports the offset position.
 */
using System.IO;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Numerics.Q64;
using Xunit;

namespace Carbon.Simulation.Tests
{
    public class CombatTests
    {
        [Fact]
        public void PositionTargetWithOffsetReadsBackEqual()
        {
            var target = Target<Sim>.Create(new Vector3(10, 0, 5), new Vector3(1, 0, 0));
            var stream = new MemoryStream();
            target.Write(new BinaryStreamWriter(stream));
            // Rewinds the stream, because the reader starts at the current position and the write
            // left it at the end.
            stream.Position = 0;

            var read = Target<Sim>.Read(new BinaryStreamReader(stream));

            Assert.Equal(target, read);
            Assert.True(read.TargetIsValid);
            Assert.False(read.UseTargetEntity);
            // The offset is applied: (10, 0, 5) plus (1, 0, 0) gives (11, 0, 5).
            Assert.Equal(new Vector3(11, 0, 5), read.TargetPosition);
        }

        [Fact]
        public void EntityTargetWithOffsetReadsBackEqual()
        {
            // A small entity system of its own supplies the entity; no session is running.
            Entity<Sim> unit = new EntitySystem<Sim>(4, 4).CreateEntity("unit");
            var target = Target<Sim>.Create(unit, new Vector3(1, 0, 0));
            var stream = new MemoryStream();
            target.Write(new BinaryStreamWriter(stream));
            stream.Position = 0;

            Assert.Equal(target, Target<Sim>.Read(new BinaryStreamReader(stream)));
        }
    }
}
