/*
 * Lets Lua scripts attach closures to script event types and runs them: EveryFrame listeners on
 * each module update, and ScriptsReady listeners once the simulation reaches Ready. The module
 * follows the simulation lifetime through SimLifetimeStageEvent, handling Instantiation itself in
 * Initialize and then subscribing for the later stages. Setup gives the frame controller the event
 * system as its Lua hooks, and PostSetup initializes either the propagated events passed to the
 * constructor or the built-in every-frame and setup-complete events. Propagated events share the
 * listener table through TryGetCallbacks and Run, and a checksum over added listeners is reported
 * through IUpdateableModule.
 */
using System;
using System.Collections.Generic;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Exceptions;
using Carbon.Core.Execution;
using Carbon.Core.Native;
using Carbon.Core.Preconditions;
using Carbon.Core.Services;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptEvents;
using Carbon.Simulation.Validation;

namespace Carbon.Simulation.ScriptModules
{
    public class EventsModule : Module, IUpdateableModule, IUse<IEventSystem>, IUse<IFrameController>
    {
        private const string kModuleName = "events";
        /// <summary>
        /// Starting capacity of the callback list made for an event type when its first listener
        /// arrives.
        /// </summary>
        private const int kNumEventHandlers = 50;
        private readonly Name kModuleLabel = Name.FromString("EventsModule");
        
        /// <summary>
        /// AddListener and RemoveListener mix this value and GetChecksum reports it; its value
        /// depends on the order in which listeners were added.
        /// </summary>
        private int mChecksum;
        /// <summary>
        /// Set when Setup installs the Lua hooks; DeactivateLuaHooks shuts the events down and
        /// removes the hooks only while this flag is set.
        /// </summary>
        private bool mLuaHooksActive;

        private IEventSystem mEventSystem;
        private IFrameController mFrameController;

        /// <summary>
        /// Listener lists keyed by event type; an entry exists only while its list holds at least
        /// one closure, because RemoveListener drops lists that become empty.
        /// </summary>
        private readonly Dictionary<ScriptEventTypes, Collection<LuaClosure>> mEventListeners = new Dictionary<ScriptEventTypes, Collection<LuaClosure>>(128);

        private EveryFrameEvent mEveryFrameEvent;
        private SetupCompleteEvent mSetupCompleteEvent;
        /// <summary>
        /// Emptied after these events are initialized at PostSetup, so they are initialized only
        /// once.
        /// </summary>
        private ILuaEvent[] mPropagatedEvents = Array.Empty<ILuaEvent>();
        
        public override string ModuleName
        {
            get { return kModuleName; }
        }

        /// <summary>
        /// The script events given here forward their simulation events to the listeners of their
        /// event type once the simulation is loaded.
        /// </summary>
        public EventsModule(params ILuaEvent[] propagatedEvents)
        {
            mPropagatedEvents = propagatedEvents;
        }

        void IUse<IEventSystem>.Bind(IEventSystem service)
        {
            mEventSystem = service;
        }

        void IUse<IEventSystem>.Unbind(IEventSystem service)
        {
            mEventSystem = null;
        }

        void IUse<IFrameController>.Bind(IFrameController service)
        {
            mFrameController = service;
        }

        void IUse<IFrameController>.Unbind(IFrameController service)
        {
            mFrameController = null;
        }
        
        public override void Initialize()
        {
            mLuaHooksActive = false;
            mEveryFrameEvent = default;

            // Instantiation is passed through the handler directly, before the subscription, and
            // its case does nothing.
            var simLifeTimeEvent = SimLifetimeStageEvent.GetEvent(SimLifetimeStage.None, SimLifetimeStage.Instantiation);
            OnSimLifetimeStageEvent(simLifeTimeEvent);
            // The later stages arrive as the simulation passes them.
            mEventSystem.AddHandler<SimLifetimeStageEvent>(OnSimLifetimeStageEvent);
        }
        
        public override void Shutdown()
        {
            DeactivateLuaHooks();
            // Removing the handler stops later stage events from reaching the cleared listener
            // table.
            mEventSystem.RemoveHandler<SimLifetimeStageEvent>(OnSimLifetimeStageEvent);
            mEventListeners.Clear();
            mEveryFrameEvent = default;
            mLuaHooksActive = false;
        }
        
        private void OnSimLifetimeStageEvent(SimLifetimeStageEvent ev)
        {
            switch (ev.NewStage)
            {
                case SimLifetimeStage.Instantiation:
                {
                    break;
                }
                case SimLifetimeStage.Setup:
                {
                    // The frame controller receives the event system as its Lua hooks;
                    // DeactivateLuaHooks sets them back to null.
                    mFrameController.SetLuaHooks(mEventSystem);
                    mLuaHooksActive = true;
                    break;
                }
                case SimLifetimeStage.PostSetup:
                {
                    // Both events are created before the branch, even when the propagated events
                    // are initialized in their place.
                    mEveryFrameEvent = new EveryFrameEvent();
                    mSetupCompleteEvent = new SetupCompleteEvent();
                    
                    if (mPropagatedEvents.Length != 0)
                    {
                        foreach (ILuaEvent propagatedEvent in mPropagatedEvents)
                        {
                            // Each propagated event gets the Lua environment, the event system,
                            // and this module's lookup and runner, so its own simulation events
                            // run the listeners of its type.
                            propagatedEvent.Initialize(mLuaEnv, mEventSystem, TryGetCallbacks, Run);
                        }
                        
                        mPropagatedEvents = Array.Empty<ILuaEvent>();
                    }
                    else
                    {
                        mEveryFrameEvent.Initialize(mLuaEnv);
                        mSetupCompleteEvent.Initialize(mLuaEnv);
                    }
                    break;
                }
                case SimLifetimeStage.LuaScriptExecuted:
                {
                    // LuaScriptExecuted chains synchronously through ScriptsReady to Ready, so a
                    // single incoming stage event ends with the ScriptsReady listeners having run.
                    SimLifetimeStageEvent stageEvent = SimLifetimeStageEvent.GetEvent(SimLifetimeStage.LuaScriptExecuted, SimLifetimeStage.ScriptsReady);
                    OnSimLifetimeStageEvent(stageEvent);
                    break;
                }
                case SimLifetimeStage.ScriptsReady:
                {
                    mLuaHooksActive = false;
                    SimLifetimeStageEvent stageEvent = SimLifetimeStageEvent.GetEvent(SimLifetimeStage.ScriptsReady, SimLifetimeStage.Ready);
                    OnSimLifetimeStageEvent(stageEvent);
                    break;
                }
                case SimLifetimeStage.Ready:
                {
                    if (mEventListeners.TryGetValue(ScriptEventTypes.ScriptsReady, out var callbacks))
                    {
                        // ScriptsReady listeners run once here, with a default data table; if none
                        // are registered, nothing runs.
                        Run(callbacks, default);
                    }
                    break;
                }
                case SimLifetimeStage.Running:
                {
                    break;
                }
                case SimLifetimeStage.PreTeardown:
                {
                    DeactivateLuaHooks();
                    break;
                }
                // Any stage not listed above is an unrecoverable error.
                default:
                {
                    Errors.Unrecoverable(CarbonErrorCodes.InvalidHandlerAccess,
                        $"Lifetime type {ev.NewStage} is unknown in {nameof(SimLifetimeStageEvent)}");
                    break;
                }
            }
        }

        private void DeactivateLuaHooks()
        {
            if (mLuaHooksActive)
            {
                mEveryFrameEvent.Shutdown();
                mSetupCompleteEvent.Shutdown();
                mFrameController.SetLuaHooks(null);
            }
        }
        
        void IUpdateableModule.Update()
        {
            // No entry means there are no EveryFrame listeners, so the update does nothing.
            if(mEventListeners.TryGetValue(ScriptEventTypes.EveryFrame, out var callbacks))
            {
                Run(callbacks, default);
            }
        }

        Name IUpdateableModule.GetLabel()
        {
            return kModuleLabel;
        }
        
        int IUpdateableModule.GetChecksum()
        {
            return mChecksum;
        }
        
        [LuaExport]
        public void AddListener(ScriptEventTypes eventType, LuaClosure callback)
        {
            if (!mEventListeners.TryGetValue(eventType, out Collection<LuaClosure> callbacks))
            {
                callbacks = new Collection<LuaClosure>(kNumEventHandlers);
                mEventListeners.Add(eventType, callbacks);
            }
            
            callbacks.Add(callback);
            // The mix depends on order: starting from a checksum of 0, adding closures with hashes
            // h1 and then h2 gives h1 * 397 ^ h2, and int overflow wraps unless the build checks
            // arithmetic.
            mChecksum = (mChecksum * 397) ^ callback.GetHashCode();
        }
        
        [LuaExport]
        public void RemoveListener(ScriptEventTypes eventType, LuaClosure callback)
        {
            if (!mEventListeners.TryGetValue(eventType, out Collection<LuaClosure> callbacks))
                return;
            
            callbacks.Remove(callback);
            mChecksum ^= callback.GetHashCode() / 397;

            // Dropping the empty list keeps the table free of entries that have no listeners.
            if (callbacks.Count == 0)
            {
                mEventListeners.Remove(eventType);
            }
        }

        /// <summary>
        /// The count is read once, so callbacks added while the loop is running do not run in this
        /// pass. Each callback runs in protected mode, so a Lua error does not stop the loop.
        /// A callback removed while the loop is running does not run in this pass.
        /// </summary>
        private void Run(Collection<LuaClosure> callbacks, LuaTable data)
        {
            int count = callbacks.Count;
            // A copy of the list, so a callback that removes listeners leaves this pass in place.
            LuaClosure[] running = callbacks.ToArray();
            for (int i = 0; i < count; ++i)
            {
                var callback = running[i];
                // A listener removed by an earlier callback of this pass does not run.
                if (!callbacks.Contains(callback))
                {
                    continue;
                }
                LuaHelpers.PCallResumable(callback, CallFlags.AllowLuaTracebackErrors, data);
            }
        }

        /// <summary>
        /// Handed to propagated events as their lookup; for an event type with no listeners it
        /// reports false and a null list.
        /// </summary>
        private bool TryGetCallbacks(ScriptEventTypes scriptEventType, out Collection<LuaClosure> callbacks)
        {
            if (mEventListeners.TryGetValue(scriptEventType, out callbacks))
            {
                return true;
            }

            callbacks = null;
            return false;
        }
    }
}
