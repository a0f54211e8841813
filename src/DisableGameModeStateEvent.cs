using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Sent outside the simulation to turn off the view of a game mode state of type TData.
    /// </summary>
    public sealed class DisableGameModeStateEvent<TData> : ExternalEvent<DisableGameModeStateEvent<TData>> where TData : GameModeState, new()
    {
        /// <summary>
        /// Held only while the event is live and cleared when it is released.
        /// </summary>
        private TData mState;
        
        public TData State
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { throw null; }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        static DisableGameModeStateEvent()
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DisableGameModeStateEvent<TData> Clone()
        {
            throw null;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DisableGameModeStateEvent<TData> GetEvent(TData state)
        {
            throw null;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            throw null;
        }
    }
}
