/*
 * Keeps a list of state objects of mixed types and lets callers act on the first one of a
 * requested type. TryGet walks States in insertion order, calls the action on the first match with
 * the caller's context and key, and reports whether any state matched.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class StateManager
    {
        public readonly Collection<object> States = new Collection<object>();

        /// <summary>
        /// Runs the action on the first state of the type the manager holds, with the anchors.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryGet<TState>(int key, Collection<Entity<Sim>> anchorEntities, System.Action<Collection<Entity<Sim>>, int, TState> action) where TState : class
        {
            // The anchor collection travels as the generic context, so both overloads share one
            // search.
            return TryGet<TState, Collection<Entity<Sim>>>(key, anchorEntities, action);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryGet<TState, TContext>(int key, TContext context, System.Action<TContext, int, TState> action) where TState : class
        {
            for (int i = 0; i < States.Count; ++i)
            {
                // The is pattern also matches subclasses of TState and never matches null entries.
                // The key plays no part in the search; it is only handed to the action.
                if (States[i] is TState state)
                {
                    action(context, key, state);
                    return true;
                }
            }
            // Reached when States is empty or holds no TState; in that case the action is never
            // called.
            return false;
        }
    }
}
