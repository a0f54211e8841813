// Stands in for the absent engine: the network transport between the peers of one game, all in this process (a
// plain stand-in of the host's transport). Each peer joins with its player id and gets its session. A message a
// peer sends becomes bytes and reaches every other peer still in the game, read back through the host's message
// factory, in the order sent; a peer that leaves is announced to the peers that stay.
using System.Collections.Generic;
using Carbon.Network;

namespace Carbon.Core.MP
{
    public sealed class PeerNetwork
    {
        private readonly object mLock = new object();
        private readonly NetworkMessageFactory mFactory;
        private readonly List<PeerSession> mPeers = new List<PeerSession>();

        public PeerNetwork(NetworkMessageFactory factory)
        {
            mFactory = factory;
        }

        // A new peer knows every peer already in the game, and they know it.
        public PeerSession Join(NetworkPlayerID player)
        {
            lock (mLock)
            {
                var session = new PeerSession(this, player);
                foreach (PeerSession peer in mPeers)
                {
                    peer.Meet(player);
                    session.Meet(peer.LocalPlayerID);
                }
                mPeers.Add(session);
                return session;
            }
        }

        internal void Send(PeerSession sender, byte[] data, uint inputFrame)
        {
            lock (mLock)
            {
                if (!mPeers.Contains(sender))
                {
                    return;
                }
                foreach (PeerSession peer in mPeers)
                {
                    if (peer != sender)
                    {
                        peer.Game.Receive(sender.LocalPlayerID, (SessionGameMessageBase)mFactory.Deserialize(data));
                    }
                }
                if (inputFrame != 0)
                {
                    sender.LatestInputFrameSent = inputFrame;
                }
            }
        }

        // The peers that stay learn which frame of input was the leaver's last.
        internal void Leave(PeerSession leaver)
        {
            var staying = new List<PeerSession>();
            lock (mLock)
            {
                if (!mPeers.Remove(leaver))
                {
                    return;
                }
                foreach (PeerSession peer in mPeers)
                {
                    peer.Left(leaver.LocalPlayerID, leaver.LatestInputFrameSent);
                    staying.Add(peer);
                }
            }
            foreach (PeerSession peer in staying)
            {
                peer.RaisePlayerLeft(leaver.LocalPlayerID);
            }
        }

        internal object Lock => mLock;
    }
}
