using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Sent outside the simulation whenever the state of a game mode of type TData changes.
    /// </summary>
    public sealed class UpdateGameModeStateEvent<TData> : ExternalEvent<UpdateGameModeStateEvent<TData>> where TData : GameModeState, new()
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
        static UpdateGameModeStateEvent()
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override UpdateGameModeStateEvent<TData> Clone()
        {
            throw null;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UpdateGameModeStateEvent<TData> GetEvent(TData state)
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
