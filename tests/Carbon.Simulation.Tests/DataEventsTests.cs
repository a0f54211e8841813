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

        // EntityInitializationCompleteEvent hands itself back to sInstances in OnEventReleased, and
        // Release returns it as well: it must still be in the pool once only, or two later requests
        // would share one instance.
        [Fact]
        public void EventReturnedInItsReleaseHookIsHandedOutOnce()
        {
            var released = EntityInitializationCompleteEvent<Sim>.GetEvent(null);
            released.Release();

            var first = EntityInitializationCompleteEvent<Sim>.GetEvent(null);
            var second = EntityInitializationCompleteEvent<Sim>.GetEvent(null);

            Assert.NotSame(first, second);
        }
    }
}
