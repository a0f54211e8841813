/*
 * Sends a copy of a game mode state in a pooled external event, built like the disable event.
 * GetEvent reserves an instance, allocates its TData only if that instance has none yet, and
 * clones the sender's state into it. Clone makes an independent event from the held copy. On
 * release, Release empties the copy, while the object stays for reuse.
 */
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class UpdateGameModeStateEvent<TData> : ExternalEvent<UpdateGameModeStateEvent<TData>> where TData : GameModeState, new()
    {
        private TData mState;
        
        public TData State
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mState; }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        static UpdateGameModeStateEvent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override UpdateGameModeStateEvent<TData> Clone()
        {
            // The clone passes the held copy back through GetEvent, so the new event gets its own
            // TData.
            return GetEvent(mState);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UpdateGameModeStateEvent<TData> GetEvent(TData state)
        {
            // The event keeps its own copy, so the sender may change or release its state at once.
            UpdateGameModeStateEvent<TData> ev = Reserve();
            // Only an instance reserved for the first time lacks a state object.
            if (ev.mState == null)
            {
                ev.mState = new TData();
            }
            ev.mState.Clone(state);
            return ev;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // The null check covers an event released before GetEvent ever gave it a state.
            mState?.Release();
        }
    }
}
