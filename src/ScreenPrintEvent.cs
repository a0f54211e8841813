/*
 * A pooled external event that carries one output string to the presentation side, and it is kept
 * out of replays. GetEvent reuses an event from the pool, Clone builds a separate copy, and
 * releasing the event clears the string.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class ScreenPrintEvent : ExternalEvent<ScreenPrintEvent>
    {
        public string Output
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mOutput; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mOutput = value; }
        }
        private string mOutput;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ScreenPrintEvent()
        {
            //We don't need to sync this event, we're just reporting information about the lua scripts to presentation.
            DoNotSyncWithReplays = true;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ScreenPrintEvent Clone()
        {
            // The copy is created with new rather than taken from the pool the way GetEvent does
            // it.
            ScreenPrintEvent event2 = new ScreenPrintEvent();
            event2.Output = this.Output;

            return event2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ScreenPrintEvent GetEvent(string output)
        {
            // The output is always reassigned, because a pooled event may still hold text from an
            // earlier use.
            ScreenPrintEvent event2 = GetNextEvent();
            event2.Output = output;

            return event2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            this.Output = null;
        }
    }
}
