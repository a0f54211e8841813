using Carbon.Core.Logging;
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

        /// <summary>
        /// What the module works in: its log reports the calls a script makes wrongly (to the
        /// level's designers), and the module goes on.
        /// </summary>
        protected readonly ModuleContext Context = new ModuleContext();

        protected ScopeBasedProfiler<SimProfilerCategory> mProfiler;

        protected SimProfilerCategory mProfilerCategory;

        /// <summary>
        /// The module joins the Lua environment its exports were loaded into, then readies what
        /// they use.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(LuaEnv luaEnv)
        {
            mLuaEnv = luaEnv;
            Initialize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Initialize()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Shutdown()
        {
            // The Lua environment may never have been assigned, so Shutdown works without one.
            mLuaEnv?.Unregister(this);
        }
    }

    /// <summary>
    /// The context of a script module (see Module.Context).
    /// </summary>
    public sealed class ModuleContext
    {
        public readonly ModuleLog Log = new ModuleLog();
    }

    /// <summary>
    /// A script module's log: each report is an error of the Lua channel.
    /// </summary>
    public sealed class ModuleLog
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Write(string message)
        {
            Carbon.Log.WriteError(LogTag.Lua, message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteLine(string message)
        {
            Carbon.Log.WriteError(LogTag.Lua, message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteLineFormat(string format, params object[] args)
        {
            Carbon.Log.WriteError(LogTag.Lua, format, args);
        }
    }
}
