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
            var frames = new List<SimFrameNumber>
            {
                SimFrameNumber.Infinity,
                new SimFrameNumber(12),
                SimFrameNumber.FromAbsolute(3),
                SimFrameNumber.Zero + 7,
            };
            frames.Sort();

            Assert.Equal(new uint[] { 3, 7, 12, uint.MaxValue }, frames.ConvertAll(f => f.Absolute).ToArray());
            Assert.True(new SimFrameNumber(8).IsNextTo(frames[1]));
            Assert.False(frames[1].IsNextTo(new SimFrameNumber(8)));
            Assert.False(SimFrameNumber.Zero.IsNextTo(SimFrameNumber.Infinity));
            Assert.Equal(frames[2], SimFrameNumber.Infinity.Clamp(frames[2]));
            Assert.Equal("Infinity", frames[3].ToString());
        }
    }
}
