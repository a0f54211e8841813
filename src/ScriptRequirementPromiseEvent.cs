/*
 * Carries a script name, script source text, a subject entity and a bool callback as a synchronous
 * event. GetEvent fills all four properties, each with a private setter, on an instance from the
 * base GetEvent. Unlike the external events here, it has no Clone override.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class ScriptRequirementPromiseEvent : SynchronousEvent<ScriptRequirementPromiseEvent>
    {
        public string ScriptToRun { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; 
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set; }
        public string ScriptSource { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; 
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set; }
        public Core.Entities.Entity<Sim> Subject { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; 
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set; }
        /// <summary>
        /// Stored as an Action&lt;bool&gt;, but this class never invokes it, so the bool result
        /// reaches the caller only if whoever receives the event calls it.
        /// </summary>
        public Action<bool> RequirementCallback { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; 
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set; }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ScriptRequirementPromiseEvent GetEvent(
            string scriptToRun,
            string scriptSource,
            Core.Entities.Entity<Sim> subject,
            Action<bool> requirementCallback)
        {
            ScriptRequirementPromiseEvent ev = GetEvent();
            ev.ScriptToRun = scriptToRun;
            ev.ScriptSource = scriptSource;
            ev.Subject = subject;
            ev.RequirementCallback = requirementCallback;

            return ev;
        }


        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
        }
    }
}
