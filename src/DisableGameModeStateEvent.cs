/*
 * Carries a copy of a game mode state in a pooled external event. GetEvent reserves an event,
 * creates its TData only the first time that pooled instance is used, and clones the given state
 * into it. Clone builds a second event from that copy. Releasing the event empties the copy
 * through Release but keeps the TData object for the next reservation.
 */
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class DisableGameModeStateEvent<TData> : ExternalEvent<DisableGameModeStateEvent<TData>> where TData : GameModeState, new()
    {
        private TData mState;
        
        public TData State
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mState; }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        static DisableGameModeStateEvent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DisableGameModeStateEvent<TData> Clone()
        {
            return GetEvent(mState);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DisableGameModeStateEvent<TData> GetEvent(TData state)
        {
            // The event keeps its own copy, so the sender may change or release its state at once.
            DisableGameModeStateEvent<TData> ev = Reserve();
            // A recycled event still holds the TData from an earlier use, so only a fresh instance
            // allocates one.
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
            // The state object stays attached after Release, so the next GetEvent fills it again
            // instead of allocating.
            mState?.Release();
        }
    }
}
