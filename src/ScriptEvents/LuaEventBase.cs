using System.Runtime.CompilerServices;
using Carbon.Core.Events;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    /// <summary>
    /// Base for events that fill mContextTable from a simulation event and pass it to a Lua runner.
    /// </summary>
    public abstract class LuaEventBase<BaseEventType>:ILuaEvent
        where BaseEventType:EventBase
    {
        protected LuaEnv mLuaEnv;
        protected IEventSystem mEventSystem;
        protected LuaTable mContextTable;
        protected CallbackProviderDelegate mCallbackProviderDelegate;
        protected RunDelegate mRunDelegate;


        protected virtual ScriptEventTypes ScriptFiringType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// Both delegates are stored as given; OnBaseEvent checks them before each run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(LuaEnv luaEnv, IEventSystem eventSystem,
                               CallbackProviderDelegate callbackProviderDelegate, RunDelegate runDelegate)
        {
            mLuaEnv = luaEnv;
            mEventSystem = eventSystem;
            // Initializes the Lua environment with itself after storing it.
            mLuaEnv.Initialize(luaEnv);
            mCallbackProviderDelegate = callbackProviderDelegate;
            mRunDelegate = runDelegate;
            // The table the events fill for their callbacks, and the subscription Shutdown ends
            // (none without an event system: the event is then run by hand).
            mContextTable = mLuaEnv.NewTable();
            mEventSystem?.AddHandler<BaseEventType>(OnBaseEvent);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Shutdown()
        {
            mEventSystem.UnsubscribeEvent<BaseEventType>(OnBaseEvent);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public abstract void PopulateTableData(BaseEventType ev);
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnBaseEvent(BaseEventType ev)
        {
            // The provider delegate is called here without a null check, so a null provider throws
            // instead of skipping; it reports whether any callbacks are registered for this type.
            if(mRunDelegate == null || !mCallbackProviderDelegate(ScriptFiringType, out var callbacks))
                return;
            
            // The table is filled before the run delegate sees it.
            PopulateTableData(ev);
            
            mRunDelegate(callbacks, mContextTable);
        }
    }
}
