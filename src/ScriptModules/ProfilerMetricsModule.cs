/*
 * Registers a Lua module named "profilermetrics" whose exports cover profiler client signals,
 * snapshots, captures and flushing. Every method is marked Conditional on
 * FEATURE_PROFILER_METRICS, so C# call sites to them are removed at compile time when that symbol
 * is undefined. The methods themselves stay in the type and can still be bound for Lua. Each body
 * here is empty.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Scripting.Lua;

namespace Carbon.Simulation.ScriptModules
{
    public class ProfilerMetricsModule : Module
    {
        private const string kModuleName = "profilermetrics";
        /// <summary>
        /// Readonly, so this entity process reference can be assigned only at its declaration or in
        /// a constructor.
        /// </summary>
        private readonly EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        
        public override string ModuleName
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => kModuleName;
        }
        
        /// <summary>
        /// Conditional can be applied only to methods returning void, so every export in this
        /// module returns nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport, Conditional("FEATURE_PROFILER_METRICS")]
        public void ClientReady()
        {
        }
        
        /// <summary>
        /// The symbol is checked when the calling code is compiled, not when this class is
        /// compiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport, Conditional("FEATURE_PROFILER_METRICS")]
        public void ClientFinished()
        {
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport, Conditional("FEATURE_PROFILER_METRICS")]
        public void StartProfiling()
        {
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport, Conditional("FEATURE_PROFILER_METRICS")]
        public void StopProfiling()
        {
        }
        
        /// <summary>
        /// captureGpu defaults to false, so callers may pass only the label.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport, Conditional("FEATURE_PROFILER_METRICS")]
        public void TakeHierarchySnapshot(string label, bool captureGpu = false)
        {
        }
        
        /// <summary>
        /// Memory and rendering snapshots take only a label, with no GPU option.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport, Conditional("FEATURE_PROFILER_METRICS")]
        public void TakeMemorySnapshot(string label)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport, Conditional("FEATURE_PROFILER_METRICS")]
        public void TakeRenderingSnapshot(string label)
        {
        }
        
        /// <summary>
        /// Captures come in start and stop pairs for the hierarchy, memory and rendering; the pairs
        /// share the label parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport, Conditional("FEATURE_PROFILER_METRICS")]
        public void StartHierarchyCapture(string label, bool captureGpu = false)
        {
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport, Conditional("FEATURE_PROFILER_METRICS")]
        public void StartMemoryCapture(string label)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport, Conditional("FEATURE_PROFILER_METRICS")]
        public void StartRenderingCapture(string label)
        {
        }
        
        /// <summary>
        /// Stopping a hierarchy capture takes the same optional captureGpu flag as starting one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport, Conditional("FEATURE_PROFILER_METRICS")]
        public void StopHierarchyCapture(string label, bool captureGpu = false)
        {
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport, Conditional("FEATURE_PROFILER_METRICS")]
        public void StopMemoryCapture(string label)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport, Conditional("FEATURE_PROFILER_METRICS")]
        public void StopRenderingCapture(string label)
        {
        }
        
        /// <summary>
        /// Takes no label, unlike the capture methods.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport, Conditional("FEATURE_PROFILER_METRICS")]
        public void FlushCaptures()
        {
        }
    }
}
