/*
 * Pooled parameterless callback that invokes a Lua closure in a given environment. Initialize
 * rejects an invalid closure by returning the instance to the pool and yielding null, so callers
 * must check the result.
 */
using Carbon.Core.Delegates;
using Carbon.Core.Pooling;
using Carbon.Scripting.Lua;

namespace Carbon.Simulation.Delegates
{
    public sealed class LuaActionDelegate : PooledDelegateBase<LuaActionDelegate>, IActionDelegate, IReleasable
    {
        private LuaClosure mCallback;
        private LuaEnv mLuaEnv;

        public LuaActionDelegate Initialize(LuaClosure callback, LuaEnv luaEnv)
        {
            // The callback must not be null, because IsValid is read on it directly.
            if (!callback.IsValid)
            {
                Release();
                return null;
            }

            mCallback = callback;
            mLuaEnv = luaEnv;
            return this;
        }

        protected override void OnPoolObjectReleased()
        {
            mCallback = null;
            mLuaEnv = null;
        }

        public void Execute()
        {
            // Interpreter errors are printed, not thrown. Neither the closure is disposed nor the
            // delegate released, so it can run again.
            try
            {
                mLuaEnv.LuaCallBegin(mCallback);
                mLuaEnv.LuaCallInvoke();
                mLuaEnv.LuaCallEnd();
            }
            catch (LuaInterpreterException ex)
            {
                mLuaEnv.Print(ex.Message);
            }
        }
    }
}
