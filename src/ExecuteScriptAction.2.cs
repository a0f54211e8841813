#region Using Directives

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Pipeline;
using Carbon.Simulation.Data;
using Carbon.Core.Events;

#endregion

namespace Carbon.Simulation
{
    /// <summary>
    /// Execute Script Action.
    /// </summary>
    public sealed partial class ExecuteScriptAction : PrincipalActionBase<ExecuteScriptAction.State, ExecuteScriptActionProvider>
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnNewState(State state)
        {
            // True means no script call is outstanding, so the first Execute just acquires a call.
            state.HasExecutionFinished = true;
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return Execute(state, ActionProvider.Script, ActionProvider.Source, context, thread, dependencies.EventBroadcaster);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ActionResult Execute(State state, string script, string source, ActionContext context, ActionThread thread, IEventBroadcaster eventBroadcaster)
        {
            // At the time of testing, we found that calls to pool methods (Acquire/Release) can incur high memory allocations.
            // As these are used a lot, we cache the lua function call here to avoid the performance penalty over simulation's numerous ticks.
            if (state.LuaFunctionCall == null)
            {
                // First run on this state: acquires a call without releasing anything.
                state.LuaFunctionCall = ScriptExecutionPool<IScriptExecution>.Acquire();
            }

            // We need to release if we have a LuaFunctionCall from a previous run so we don't leak it when we reacquire below.
            else if (!state.HasExecutionFinished)
            {
                // Unsubscribes before releasing, so the pooled call cannot later report back into
                // this state.
                state.LuaFunctionCall.OnExecutionFinished -= state.ExecutionFinishedHandler;
                ScriptExecutionPool<IScriptExecution>.Release(state.LuaFunctionCall);
                state.LuaFunctionCall = ScriptExecutionPool<IScriptExecution>.Acquire();
            }

            // Subscribes on every run, because OnExecutionFinished unsubscribes once the call
            // finishes.
            state.LuaFunctionCall.OnExecutionFinished += state.ExecutionFinishedHandler;
            // Each run starts the script with a new, empty target list.
            state.LuaFunctionCall.Init(script, new List<TargetReference<Sim>>());
            // Set only after Init; OnExecutionFinished sets it back to true.
            state.HasExecutionFinished = false;
            var executeScriptEvent = new ExecuteScriptEvent(state.LuaFunctionCall, source, context, thread);
            // The script is run by whatever handles the event. This action reports success at
            // once, whatever the script's result.
            eventBroadcaster.PublishEvent(executeScriptEvent);
            return ActionResult.SuccessResult;
        }

        public partial class State : ActionStateContainer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public State()
            {
                ExecutionFinishedHandler = OnExecutionFinished;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private void OnExecutionFinished(ActionResult executionResult)
            {
                // Returns the call to the pool and nulls the field, so the next Execute acquires a
                // fresh one.
                LuaFunctionCall.OnExecutionFinished -= ExecutionFinishedHandler;
                ScriptExecutionPool<IScriptExecution>.Release(LuaFunctionCall);
                LuaFunctionCall = null;
                HasExecutionFinished = true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int GetChecksum()
            {
                var hash = base.GetChecksum();
                unchecked
                {
                    // The call is null once it has finished, and a null call hashes as 0.
                    hash = (hash * 23) + (LuaFunctionCall?.GetHashCode() ?? 0);
                    hash = (hash * 23) + HasExecutionFinished.GetHashCode();
                }

                return hash;
            }
        }
    }
}
