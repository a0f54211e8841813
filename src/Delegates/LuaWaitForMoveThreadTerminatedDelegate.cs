using Carbon.Core.Delegates;
using Carbon.Core.Pooling;
using Carbon.Scripting.Lua;

namespace Carbon.Simulation.Delegates
{
    /// <summary>
    /// This pooled delegate is designed to be used with WaitForMove to allow for WaitUntil/When.
    /// See AddWaitForMoveThreadTerminatedCallbackNoCheck and AddWaitForMoveThreadTerminatedCallback methods in LuaSimFacade.
    /// </summary>
    public sealed class LuaWaitForMoveThreadTerminatedDelegate : PooledDelegateBase<LuaWaitForMoveThreadTerminatedDelegate>, IActionDelegate<ActionThread>, IReleasable
    {
        private LuaClosure mOnTerminated;
        private LuaEnv mLuaEnv;

        public LuaWaitForMoveThreadTerminatedDelegate Initialize(LuaClosure onTerminated, LuaEnv luaEnv)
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
            // Executing and Ready mean the thread has not really ended; the callback waits for a
            // later call.
            if (thread.LastResult == ActionResult.Executing || thread.LastResult == ActionResult.Ready)
            {
                return;
            }

            try
            {
                // The cast throws InvalidCastException, which the catch does not handle, if the
                // root state is not a MoveAction.State; the value is otherwise unused.
                MoveAction.State state = (MoveAction.State)thread.RootActionState;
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

            // Returns itself to the pool once the callback has run.
            Release();
        }
    }
}
