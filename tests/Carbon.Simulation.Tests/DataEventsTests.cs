using Xunit;

namespace Carbon.Simulation.Tests
{
    public class DataEventsTests
    {
        // SimTickStartEvent takes its instances through s_eventPool: a clone is a separate pooled
        // instance, so releasing the original clears only the original and the clone keeps its frame.
        [Fact]
        public void CloneOfPooledEventOutlivesReleaseOfOriginal()
        {
            SimTickStartEvent original = SimTickStartEvent.GetEvent(new SimFrameNumber(42));
            SimTickStartEvent clone = original.Clone();

            original.Release();

            Assert.NotSame(original, clone);
            Assert.Equal(42u, clone.Frame.Value);
            Assert.Equal(0u, original.Frame.Value);
        }
    }
}
