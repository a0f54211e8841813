/*
 * Carries one simulation frame number in a pooled external event. GetEvent and Clone set the frame
 * on an instance from the shared pool, and OnEventReleased resets it to default before reuse.
 */
using Carbon.Core.Events;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    public sealed class SimTickStartEvent : ExternalEvent<SimTickStartEvent>
    {
        public SimFrameNumber Frame { get; private set; }
        protected override void OnEventReleased()
        {
            base.OnEventReleased();
            this.Frame = default;
        }
        public static SimTickStartEvent GetEvent(SimFrameNumber forFrame)
        {
            var evt = s_eventPool.GetPooledInstance();
            evt.Frame = forFrame;
            return evt;
        }
        public override SimTickStartEvent Clone()
        {
            var evt = s_eventPool.GetPooledInstance();
            evt.Frame = this.Frame;
            return evt;
        }
    }
}
