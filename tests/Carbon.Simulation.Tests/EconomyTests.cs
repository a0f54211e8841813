/*
 * Checks how a script-side event reacts to a base event. It asks a callback provider for the
 * callbacks of its own event type. It passes them to the runner delegate only when the provider
 * reports some.
 */
using Carbon.Core.Collections;
using Carbon.Core.Events;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;
using Xunit;

namespace Carbon.Simulation.Tests
{
    public class EconomyTests
    {
        // A script event asks the provider for its own event type's callbacks and runs exactly those;
        // when the provider has none, nothing runs.
        [Fact]
        public void LuaEventRunsTheCallbacksOfItsTypeOnlyWhenThereAreAny()
        {
            var registered = new Collection<LuaClosure>();
            bool hasCallbacks = false;
            ScriptEventTypes askedFor = ScriptEventTypes.EveryFrame;
            Collection<LuaClosure> ran = null;
            var luaEvent = new ScriptEvents.TechModifiedEvent();
            // The provider records which type it was asked for and hands back the registered
            // collection only when hasCallbacks is set. The runner records the collection it was
            // given.
            luaEvent.Initialize(LuaEnv.Create(), null,
                (ScriptEventTypes type, out Collection<LuaClosure> callbacks) =>
                {
                    askedFor = type;
                    callbacks = hasCallbacks ? registered : null;
                    return hasCallbacks;
                },
                (callbacks, data) => ran = callbacks);
            // A reserved external tech-modified event used as the base event for both calls.
            var ev = ExternalEvent<TechModifiedEvent<Sim>>.Reserve();

            // The first call asks for TechModified, finds no callbacks, and leaves ran null.
            luaEvent.OnBaseEvent(ev);
            Assert.Equal(ScriptEventTypes.TechModified, askedFor);
            Assert.Null(ran);

            hasCallbacks = true;
            // With callbacks reported, the runner receives exactly the registered collection.
            luaEvent.OnBaseEvent(ev);
            Assert.Same(registered, ran);
        }
    }
}
