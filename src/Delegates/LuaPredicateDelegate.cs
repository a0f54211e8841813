/*
 * Pooled predicate that asks a Lua closure to decide on a value of type T. Initialize returns null
 * and puts the instance back in the pool when the filter is null or invalid. Execute pushes the
 * value as the only argument, invokes the closure and reads a bool result.
 */
using Carbon.Core.Delegates;
using Carbon.Core.Pooling;
using Carbon.Scripting.Lua;

namespace Carbon.Simulation.Delegates
{
    public sealed class LuaPredicateDelegate<T> : PooledDelegateBase<LuaPredicateDelegate<T>>, IPredicateDelegate<T>, IReleasable
    {
        private LuaClosure mFilter;
        private LuaEnv mLuaEnv;

        public LuaPredicateDelegate<T> Initialize(LuaClosure filter, LuaEnv luaEnv)
        {
            if (filter == null || !filter.IsValid)
            {
                Release();
                return null;
            }

            mFilter = filter;
            mLuaEnv = luaEnv;
            return this;
        }

        protected override void OnPoolObjectReleased()
        {
            mFilter = null;
            mLuaEnv = null;
        }

        public bool Execute(T predicate)
        {
            try
            {
                mLuaEnv.LuaCallBegin(mFilter);
                mLuaEnv.LuaCallPushArgument(predicate);
                mLuaEnv.LuaCallInvoke();
                // The result is read before LuaCallEnd, the last step of the call sequence.
                bool retVal = mLuaEnv.LuaCallGetReturnValue<bool>();
                mLuaEnv.LuaCallEnd();

                return retVal;
            }
            catch (LuaInterpreterException ex)
            {
                mLuaEnv.Print(ex.Message);
                return false;
            }
        }
    }
}
