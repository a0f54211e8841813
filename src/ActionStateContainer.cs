/*
 * Base for per-action state objects: a subclass holds one action's state, reports a checksum of
 * it, and is read back as its concrete type through GetState, while actions that keep no state
 * share the None instance.
 */
using Carbon.Core;
using Carbon.Core.Pipeline;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public abstract class ActionStateContainer
    {
        public bool IsActive;
        public readonly ActionThread.ThreadHandle CreatingThread;

        public abstract int GetChecksum();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TState GetState<TState>() where TState : ActionStateContainer, new()
        {
            // The as cast gives null when this container is not a TState, and the assert flags
            // that case.
            TState state = this as TState;
            CarbonLog.Assert(state != null);
            return state;
        }

        /// <summary>
        /// The shared container of stateless actions.
        /// </summary>
        public sealed class None : ActionStateContainer
        {
            public static readonly None Instance = new None();

            public override int GetChecksum()
            {
                // None holds no state, so its checksum is a constant zero.
                return 0;
            }
        }
    }
}
