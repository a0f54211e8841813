// Stands in for the absent engine: the game channel of a session, with a handler per message type. Messages
// from peers may arrive on any thread; they wait here until the owner's thread dispatches them, and the
// channel notes, per sender, the latest frame of input it has handed to a handler.
using System;
using System.Collections.Generic;
using Carbon.Network;

namespace Carbon.Core.MP
{
    public sealed class SessionGame
    {
        private readonly object mLock = new object();
        private readonly Dictionary<Type, Action<NetworkPlayerID, SessionGameMessageBase>> mHandlers = new Dictionary<Type, Action<NetworkPlayerID, SessionGameMessageBase>>();
        private readonly Queue<(NetworkPlayerID, SessionGameMessageBase)> mReceived = new Queue<(NetworkPlayerID, SessionGameMessageBase)>();
        private readonly Dictionary<NetworkPlayerID, uint> mLatestInputFrame = new Dictionary<NetworkPlayerID, uint>();

        public void RegisterMessageHandler<T>(SessionGameMessageHandler<T> handler) where T : SessionGameMessageBase
        {
            lock (mLock)
            {
                mHandlers[typeof(T)] = handler.Invoke;
            }
        }

        public void ClearMessageHandlers()
        {
            lock (mLock)
            {
                mHandlers.Clear();
            }
        }

        // A message from a peer waits here until the next DispatchGameMessages.
        public void Receive(NetworkPlayerID sender, SessionGameMessageBase message)
        {
            lock (mLock)
            {
                mReceived.Enqueue((sender, message));
            }
        }

        // The latest frame whose input from the sender a handler has taken (0: none).
        internal uint LatestInputFrameFrom(NetworkPlayerID sender)
        {
            lock (mLock)
            {
                return mLatestInputFrame.TryGetValue(sender, out uint frame) ? frame : 0;
            }
        }

        internal void DispatchReceived()
        {
            while (true)
            {
                NetworkPlayerID sender;
                SessionGameMessageBase message;
                Action<NetworkPlayerID, SessionGameMessageBase> handler;
                lock (mLock)
                {
                    if (mReceived.Count == 0)
                    {
                        return;
                    }
                    (sender, message) = mReceived.Dequeue();
                    mHandlers.TryGetValue(message.GetType(), out handler);
                }
                if (handler == null)
                {
                    continue;
                }
                handler(sender, message);
                if (message.InputFrame != 0)
                {
                    lock (mLock)
                    {
                        if (!mLatestInputFrame.TryGetValue(sender, out uint latest) || latest < message.InputFrame)
                        {
                            mLatestInputFrame[sender] = message.InputFrame;
                        }
                    }
                }
            }
        }
    }
}
