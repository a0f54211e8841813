/*
 * Builds a new Lua context table on each call, filled with a frame number and an elapsed time
 * taken from a frame controller. Initialize must run before GetData, because GetData reads the
 * stored Lua environment; Shutdown does nothing.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    public class EveryFrameEvent
    {
        protected LuaEnv mLuaEnv;
        public LuaTable ContextTable
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get;
            [MethodImpl(MethodImplOptions.NoInlining)] protected set;
        }

        /// <summary>
        /// These keys are private, so only GetData writes them.
        /// </summary>
        private const string kFrameNumber = "frameNumber";        
        private const string kTotalElapsedTime = "totalElapsedTime";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(LuaEnv luaEnv)
        {
            mLuaEnv = luaEnv;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Shutdown()
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetData(IFrameController frameController)
        {
            // Each call replaces ContextTable, so tables handed out earlier keep their old values.
            ContextTable = mLuaEnv.NewTable();

            // get frameNumber
            ContextTable[kFrameNumber] = frameController.LastProcessedSimFrame.Absolute + 1;
            // Elapsed time comes from the last processed frame, not the frame number above: with
            // 40 frames processed and 20 ticks per second, frameNumber is 41 and the elapsed time
            // is 2.
            ContextTable[kTotalElapsedTime] = (double)((int)frameController.LastProcessedSimFrame.Absolute / frameController.TicksPerSecond);
        }
    }
}
