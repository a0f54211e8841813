/*
 * A pooled synchronous event that asks for a script to be run on behalf of an action. It carries
 * the script name, its source, the action context and thread, and a callback for the action's
 * result. GetEvent takes an instance from the pool and sets all five. Only GetEvent can set them,
 * since the setters are private.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class ScriptActionPromiseEvent : SynchronousEvent< ScriptActionPromiseEvent >
    {
        public string ScriptToRun { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        
        public string ScriptSource { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        
        public Action< ActionResult > ActionResultCallback { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        
        public ActionContext Context { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public ActionThread Thread { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ScriptActionPromiseEvent GetEvent(
            string                          scriptToRun,
            string                          scriptSource,
            ActionContext                   context,
            ActionThread                    thread,
            Action< ActionResult >          actionResultCallback )
        {
            // The instance comes from the pool, so every property is assigned here rather than
            // trusted from a previous use.
            var ev = PooledObject.Reserve<ScriptActionPromiseEvent>();

            ev.ScriptToRun = scriptToRun;
            ev.ScriptSource = scriptSource;
            ev.Context = context;
            ev.Thread  = thread;
            ev.ActionResultCallback = actionResultCallback;

            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // The context is reset to its default before the base release runs.
            Context = default;
            
            base.OnEventReleased();
        }
    }
}
