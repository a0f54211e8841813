// Stands in for the absent engine: the game channel of a session, with a handler per message type.
using System;
using System.Collections.Generic;
using Carbon.Network;

namespace Carbon.Core.MP
{
    public sealed class SessionGame
    {
        private readonly Dictionary<Type, Action<NetworkPlayerID, SessionGameMessageBase>> mHandlers = new Dictionary<Type, Action<NetworkPlayerID, SessionGameMessageBase>>();
        private readonly Queue<(NetworkPlayerID, SessionGameMessageBase)> mReceived = new Queue<(NetworkPlayerID, SessionGameMessageBase)>();

        public void RegisterMessageHandler<T>(SessionGameMessageHandler<T> handler) where T : SessionGameMessageBase
        {
            mHandlers[typeof(T)] = handler.Invoke;
        }

        public void ClearMessageHandlers() => mHandlers.Clear();

        // A message from a peer waits here until the next DispatchGameMessages.
        public void Receive(NetworkPlayerID sender, SessionGameMessageBase message) => mReceived.Enqueue((sender, message));

        internal void DispatchReceived()
        {
            while (mReceived.Count > 0)
            {
                var (sender, message) = mReceived.Dequeue();
                if (mHandlers.TryGetValue(message.GetType(), out var handler))
                {
                    handler(sender, message);
                }
            }
        }
    }
}
