/*
 * Holds a Lua environment and hands out a new, empty context table for setup-complete callbacks.
 * Initialize must run before GetData; Shutdown does nothing.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    public class SetupCompleteEvent
    {
        protected LuaEnv mLuaEnv;
        public LuaTable ContextTable
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get;
            [MethodImpl(MethodImplOptions.NoInlining)] protected set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(LuaEnv luaEnv)
        {
            // GetData dereferences this field, so calling GetData before Initialize throws.
            mLuaEnv = luaEnv;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Shutdown()
        {
            
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetData()
        {
            // Each call replaces ContextTable with a new empty table, so no keys carry over from
            // an earlier call.
            ContextTable = mLuaEnv.NewTable();
        }  
    }
}
