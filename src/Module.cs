using Carbon.Core.Utility.Profiler;
using Carbon.Core.Utility.Statistics;
using Carbon.Scripting.Lua;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Base class for simulation modules exposed to Lua; the object members are kept out of the Lua
    /// export.
    /// </summary>
    [LuaExportHideMember("Equals")]
    [LuaExportHideMember("GetHashCode")]
    [LuaExportHideMember("GetType")]
    [LuaExportHideMember("ToString")]
    public abstract class Module
    {
        public abstract string ModuleName
        {
            get;
        }

        protected LuaEnv mLuaEnv;

        protected ScopeBasedProfiler<SimProfilerCategory> mProfiler;

        protected SimProfilerCategory mProfilerCategory;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Shutdown()
        {
            // The Lua environment may never have been assigned, so Shutdown works without one.
            mLuaEnv?.Unregister(this);
        }
    }
}
