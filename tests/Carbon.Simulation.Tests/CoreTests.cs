/*
 * Checks two value types from the simulation core. SimFrameNumber is checked for sort order,
 * adjacency, clamping and the printed form of Infinity. PerPlayerStatBuffer is checked as a
 * bounded queue that refuses samples when full and returns them first in, first out.
 */
using System.Collections.Generic;
using Carbon.Simulation;
using Xunit;

namespace Carbon.Simulation.Tests
{
    public class CoreTests
    {
        [Fact]
        public void FramesSortByNumberWithInfinityAboveEveryFrame()
        {
            // Listed out of order, with Infinity first, and built four different ways, so the sort
            // has to compare by absolute frame.
            var frames = new List<SimFrameNumber>
            {
                SimFrameNumber.Infinity,
                new SimFrameNumber(12),
                SimFrameNumber.FromAbsolute(3),
                SimFrameNumber.Zero + 7,
            };
            frames.Sort();

            // Infinity's absolute value is uint.MaxValue, which is why it sorts after every real
            // frame.
            Assert.Equal(new uint[] { 3, 7, 12, uint.MaxValue }, frames.ConvertAll(f => f.Absolute).ToArray());
            // IsNextTo is one-directional: 8 is next to 7, but 7 is not next to 8. Infinity does
            // not wrap round to Zero.
            Assert.True(new SimFrameNumber(8).IsNextTo(frames[1]));
            Assert.False(frames[1].IsNextTo(new SimFrameNumber(8)));
            Assert.False(SimFrameNumber.Zero.IsNextTo(SimFrameNumber.Infinity));
            // Clamping Infinity to frame 12 yields 12.
            Assert.Equal(frames[2], SimFrameNumber.Infinity.Clamp(frames[2]));
            Assert.Equal("Infinity", frames[3].ToString());
        }

        [Fact]
        public void PerPlayerStatBufferRefusesSamplesWhenFullAndHandsThemOutInOrder()
        {
            var buffer = new PerPlayerStatBuffer();
            int accepted = 0;
            // Twenty samples are offered; only 16 fit, and Enqueue returns false for the rest.
            for (int slot = 0; slot < 20; ++slot)
            {
                if (buffer.Enqueue(new PerPlayerStatSample(slot, slot * 10)))
                {
                    ++accepted;
                }
            }
            Assert.Equal(16, accepted);

            // Dequeuing the oldest sample (slot 0) frees one place, so sample 99 is accepted at
            // the tail.
            Assert.True(buffer.Dequeue(out var first));
            Assert.Equal(0, first.PlayerSlotIndex);
            Assert.True(buffer.Enqueue(new PerPlayerStatSample(99, 1)));

            var slots = new List<int>();
            while (buffer.Dequeue(out var sample))
            {
                slots.Add(sample.PlayerSlotIndex);
            }
            // The queue holds slots 1 to 15, then 99, in that order.
            Assert.Equal(16, slots.Count);
            Assert.Equal(1, slots[0]);
            Assert.Equal(15, slots[14]);
            Assert.Equal(99, slots[15]);
        }
    }
}
