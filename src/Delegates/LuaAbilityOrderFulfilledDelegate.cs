/*
 * Pooled callback that runs a Lua closure when an ability order finishes with AnySuccess status,
 * then disposes that closure in the Lua environment. Any other status, or a null closure, does
 * nothing, and the closure is then not disposed. Execute does not release the instance itself.
 */
using Carbon.Core.Delegates;
using Carbon.Core.Pooling;
using Carbon.Scripting.Lua;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.Delegates
{
    /// <summary>
    /// Implements a pooled action delegate that executes Lua code when an ability order is fulfilled.
    /// </summary>
    public sealed class LuaAbilityOrderFulfilledDelegate : PooledDelegateBase<LuaAbilityOrderFulfilledDelegate>, IActionDelegate<AbilityOrderFulfillmentStatus, AbilityAttributes>, IReleasable
    {
        private LuaEnv mLuaEnv;
        private LuaClosure mLuaClosure;

        public LuaAbilityOrderFulfilledDelegate Initialize(LuaClosure luaClosure, LuaEnv luaEnv)
        {
            mLuaClosure = luaClosure;
            mLuaEnv = luaEnv;
            return this;
        }

        /// <summary>
        /// Only the environment is cleared here. mLuaClosure keeps its value until the next
        /// Initialize overwrites it.
        /// </summary>
        protected override void OnPoolObjectReleased()
        {
            mLuaEnv = null;
        }

        public void Execute(AbilityOrderFulfillmentStatus completedStatus, AbilityAttributes ability)
        {
            if (completedStatus == AbilityOrderFulfillmentStatus.AnySuccess && mLuaClosure != null)
            {
                // Runs the closure as begin, invoke and end, in that order. An interpreter error
                // is printed to the environment instead of being thrown.
                try
                {
                    mLuaEnv.LuaCallBegin(mLuaClosure);
                    mLuaEnv.LuaCallInvoke();
                    mLuaEnv.LuaCallEnd();
                }
                catch (LuaInterpreterException ex)
                {
                    mLuaEnv.Print(ex.Message);
                }
                finally
                {
                    // Runs whether or not the call succeeded, so each closure is used at most
                    // once.
                    mLuaEnv.DisposeLuaClosure(mLuaClosure.ClosureId);
                }
            }
        }
    }
}
