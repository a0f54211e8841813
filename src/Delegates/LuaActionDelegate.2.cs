/*
 * Initialize binds a closure and an environment, Execute runs one call through that environment,
 * and releasing to the pool drops both references.
 */
using Carbon.Core.Delegates;
using Carbon.Core.Pooling;
using Carbon.Scripting.Lua;

namespace Carbon.Simulation.Delegates
{
    /// <summary>
    /// Pooled delegate implementation that can call a LuaClosure reference
    /// when using the Lua integration in the simulation.
    /// </summary>
    public sealed class LuaActionDelegate<T> : PooledDelegateBase<LuaActionDelegate<T>>, IActionDelegate<T>, IReleasable
    {
        private LuaClosure mCallback;
        private LuaEnv     mLuaEnv;

        public LuaActionDelegate<T> Initialize(LuaClosure callback, LuaEnv luaEnv)
        {
            // An absent or invalid closure sends this instance straight back to the pool and
            // returns null, so callers must check the result and not use the instance again.
            if (callback == null || !callback.IsValid)
            {
                Release();
                return null;
            }

            mCallback = callback;
            mLuaEnv   = luaEnv;

            return this;
        }


        protected override void OnPoolObjectReleased()
        {
            mCallback = null;
            mLuaEnv   = null;
        }

        public void Execute(T argument)
        {
            try
            {
                mLuaEnv.LuaCallBegin(mCallback);
                mLuaEnv.LuaCallPushArgument(argument);
                mLuaEnv.LuaCallInvoke();
                mLuaEnv.LuaCallEnd();
            }
            catch (LuaInterpreterException ex)
            {
                // Interpreter errors are printed through the environment and not rethrown, so a
                // failing script does not stop the caller.
                mLuaEnv.Print(ex.Message);
            }
        }

        void IReleasable.Release() => base.Release();
    }
}
