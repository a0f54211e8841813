using Carbon.Core.Delegates;
using Carbon.Core.Pooling;
using Carbon.Scripting.Lua;

namespace Carbon.Simulation.Delegates
{
    /// <summary>
    /// This pooled delegate is designed to be used with WaitForAction to allow for WaitUntil/When.
    /// See AddWaitForActionThreadTerminatedCallbackNoCheck method in LuaSimFacade.
    /// </summary>
    public sealed class LuaWaitForAttackMoveThreadTerminatedDelegate : PooledDelegateBase<LuaWaitForAttackMoveThreadTerminatedDelegate>, IActionDelegate<ActionThread>, IReleasable
    {
        private LuaClosure mOnTerminated;
        private LuaEnv mLuaEnv;

        public LuaWaitForAttackMoveThreadTerminatedDelegate Initialize(LuaClosure onTerminated, LuaEnv luaEnv)
        {
            mOnTerminated = onTerminated;
            mLuaEnv = luaEnv;

            return this;
        }

        protected override void OnPoolObjectReleased()
        {
            mOnTerminated = null;
            mLuaEnv = null;
        }

        public void Execute(ActionThread thread)
        {
            // Executing and Ready mean the thread has not really ended, so the delegate stays
            // alive for a later call.
            if (thread.LastResult == ActionResult.Executing || thread.LastResult == ActionResult.Ready)
            {
                return;
            }

            try
            {
                mLuaEnv.LuaCallBegin(mOnTerminated);
                mLuaEnv.LuaCallInvoke();
                mLuaEnv.LuaCallEnd();
            }
            catch (LuaInterpreterException ex)
            {
                mLuaEnv.Print(ex.Message);
            }
            finally
            {
                // The closure is disposed before Release clears the field, so this order must
                // stay.
                mLuaEnv.DisposeLuaClosure(mOnTerminated.ClosureId);
            }

            // Returns itself to the pool after a single real termination; callers must not keep
            // the reference.
            Release();
        }
    }
}
