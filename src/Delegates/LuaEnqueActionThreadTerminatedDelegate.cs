using Carbon.Core.Delegates;
using Carbon.Core.Pooling;
using Carbon.Scripting.Lua;

namespace Carbon.Simulation.Delegates
{
    /// <summary>
    /// This pooled delegate is designed to be used with EnqueActionGroup to invoke callback when group terminates.
    /// </summary>
    public sealed class LuaEnqueActionThreadTerminatedDelegate : PooledDelegateBase<LuaEnqueActionThreadTerminatedDelegate>, IActionDelegate<ActionThread>, IReleasable
    {
        private LuaClosure mOnTerminated;
        private LuaEnv mLuaEnv;

        public LuaEnqueActionThreadTerminatedDelegate Initialize(LuaClosure onTerminated, LuaEnv luaEnv)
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
            // Only a finished thread triggers the callback; Executing and Ready (never run) are ignored.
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

            // Returns itself to the pool, so each delegate fires at most once.
            Release();
        }
    }
}
