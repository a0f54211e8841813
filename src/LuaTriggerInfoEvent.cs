/*
 * A pooled external event that carries one string of script trigger information to the
 * presentation side. GetEvent takes an event from the pool and fills it, Clone makes a new copy
 * outside the pool, and releasing the event clears the string.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Events;
using System;
using Carbon.Scripting.Lua;

namespace Carbon.Simulation
{
    public class LuaTriggerInfoEvent : ExternalEvent<LuaTriggerInfoEvent>
    {
        public String InfoString;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static LuaTriggerInfoEvent()
        {
            //We don't need to sync this event, we're just reporting information about the lua scripts to presentation.
            DoNotSyncWithReplays = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LuaTriggerInfoEvent GetEvent(String infoString)
        {
            // The pool may hand back a used event, so InfoString is always reassigned here.
            LuaTriggerInfoEvent event2 = GetNextEvent();
            event2.InfoString = infoString;
            return event2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override LuaTriggerInfoEvent Clone()
        {
            LuaTriggerInfoEvent event2 = new LuaTriggerInfoEvent();
            event2.InfoString = this.InfoString;

            return event2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Dropping the reference keeps a pooled event from holding the string alive.
            this.InfoString = null;
        }
    }
}
