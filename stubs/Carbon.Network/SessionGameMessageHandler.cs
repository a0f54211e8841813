// Stands in for the absent engine: routes game messages that arrived from peers to their registered handlers.
using System;
using System.Collections.Generic;
using Carbon.Core.MP;

namespace Carbon.Network
{
    public enum MessageQueueProcessingTarget
    {
        MainThread,
        SimThread
    }

    public delegate void SessionGameMessageCallback(NetworkPlayerID sender, SessionGameMessageBase message);

    public class SessionGameMessageHandler<T> where T : SessionGameMessageBase
    {
        private readonly SessionGameMessageCallback mCallback;

        public SessionGameMessageHandler(SessionGameMessageCallback callback)
        {
            mCallback = callback;
        }

        public void Invoke(NetworkPlayerID sender, SessionGameMessageBase message) => mCallback(sender, message);
    }

    // Dispatches, on the thread that calls it, the messages the session has received since the last call.
    public sealed class SessionGameMessageHandler
    {
        private readonly SessionGame mGame;

        public SessionGameMessageHandler(SessionGame game)
        {
            mGame = game;
        }

        public MessageQueueProcessingTarget QueueProcessingTarget { get; set; }

        public void DispatchGameMessages() => mGame.DispatchReceived();
    }
}
