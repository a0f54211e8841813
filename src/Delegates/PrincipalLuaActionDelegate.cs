/*
 * Pooled callback that invokes a Lua closure with an entity as its single argument. Initialize
 * rejects a null or invalid closure by releasing the instance and returning null. Execute neither
 * releases the instance nor disposes the closure, so it can be invoked repeatedly until its owner
 * releases it.
 */
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Scripting.Lua;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.Delegates
{
    public sealed class PrincipalLuaActionDelegate : PooledDelegateBase<PrincipalLuaActionDelegate>, IActionDelegate, IReleasable
    {
        private Entity<Sim> mEntity;
        private LuaClosure mCallback;
        private LuaEnv mLuaEnv;

        public PrincipalLuaActionDelegate Initialize(Entity<Sim> entity, LuaClosure callback, LuaEnv luaEnv)
        {
            if (callback == null || !callback.IsValid)
            {
                Release();
                return null;
            }

            mEntity = entity;
            mCallback = callback;
            mLuaEnv = luaEnv;
            return this;
        }

        protected override void OnPoolObjectReleased()
        {
            mEntity = Entity<Sim>.None;
            mCallback = null;
            mLuaEnv = null;
        }

        public void Execute()
        {
            try
            {
                mLuaEnv.LuaCallBegin(mCallback);
                // The entity is the only argument pushed, so the Lua function receives it as its
                // first parameter.
                mLuaEnv.LuaCallPushArgument(mEntity);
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
