using System.Runtime.CompilerServices;
using Carbon.Core.Events;
using Carbon.Scripting.Lua;

namespace Carbon.Simulation
{
    /// <summary>
    ///     Event to payload memory usage info that is returned from the simulation request LuaMemoryUsageInfoCommand.
    /// <seealso cref="LuaMemoryUsageInfoCommand"/> 
    /// </summary>
    public class LuaMemoryUsageInfoEvent : ExternalEvent<LuaMemoryUsageInfoEvent>
    {
        /// <summary>
        /// Handed to presentation as it was received. Clone copies the references, not the
        /// contents.
        /// </summary>
        public SELRENEXLuaMemoryInfo MemoryInfo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mMemoryInfo; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mMemoryInfo = value; }
        }

        public SELRENEXLuaTypeTrackingInfo TypeTrackingInfo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mTypeTrackingInfo; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mTypeTrackingInfo = value; }
        }

        private SELRENEXLuaMemoryInfo mMemoryInfo;
        private SELRENEXLuaTypeTrackingInfo mTypeTrackingInfo;

        /// <summary>
        /// A static constructor runs once per type, so the flag applies to every instance of this
        /// event.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static LuaMemoryUsageInfoEvent()
        {
            //We don't need to sync this event, we're just reporting information about the lua scripts to presentation.
            DoNotSyncWithReplays = true;
        }

        /// <summary>
        /// Builds a new instance outside the pool, so the copy can outlive the release of the
        /// pooled original.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override LuaMemoryUsageInfoEvent Clone()
        {
            LuaMemoryUsageInfoEvent event2 = new LuaMemoryUsageInfoEvent();
            event2.MemoryInfo = this.MemoryInfo;
            event2.TypeTrackingInfo = this.TypeTrackingInfo;

            return event2;
        }

        /// <summary>
        /// Returns a LuaMemoryUsageInfoEvent payloaded with the passed in memoryInfo and typeTrackingInfo.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LuaMemoryUsageInfoEvent GetEvent(SELRENEXLuaMemoryInfo memoryInfo, SELRENEXLuaTypeTrackingInfo typeTrackingInfo)
        {
            LuaMemoryUsageInfoEvent event2 = GetNextEvent();
            event2.MemoryInfo = memoryInfo;
            event2.TypeTrackingInfo = typeTrackingInfo;
            return event2;
        }

        /// <summary>
        /// Clears both references so a pooled instance does not keep the Lua info objects alive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            this.MemoryInfo = null;
            this.TypeTrackingInfo = null;
        }
    }
}
