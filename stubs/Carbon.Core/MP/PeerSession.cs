// Stands in for the absent engine: one peer's session of a game played by several peers in this process, over
// the stand-in transport (PeerNetwork). A frame is synchronized once this peer has handled the frame's input of
// every other peer; a peer that has left is waited for only up to the last frame of input it sent. A peer can
// stop sending (its messages are held, in order, until it resumes) or leave (then it waits for no one).
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Network;

namespace Carbon.Core.MP
{
    public sealed class PeerSession : ISession, IChiefNetworkMessageDispatcher
    {
        private readonly PeerNetwork mNetwork;
        // The other players of the game, with the last frame of input of those that left.
        private readonly Dictionary<NetworkPlayerID, uint?> mPeers = new Dictionary<NetworkPlayerID, uint?>();
        private readonly List<(byte[] Data, uint InputFrame)> mHeld = new List<(byte[], uint)>();
        private bool mHolding;
        private bool mHasLeft;

        internal PeerSession(PeerNetwork network, NetworkPlayerID player)
        {
            mNetwork = network;
            LocalPlayerID = player;
        }

        public NetworkPlayerID LocalPlayerID { get; }
        public SessionGame Game { get; } = new SessionGame();
        public IAttributeDatabase GameSettings { get; set; }
        public bool IsDecoupled => false;
        public bool IsMultiplayerSession => true;
        public SessionState State => SessionState.Running;
        public SessionType SessionType => SessionType.Local;
        public IChiefNetworkMessageDispatcher IChiefNetworkMessageDispatcher => this;
        public TransportExceptionHandler TransportExceptionEvent { get; set; }
        public event PlayerLeftHandler PlayerLeft;

        internal uint LatestInputFrameSent { get; set; }

        public void SendGameMessage(SessionGameMessageBase message)
        {
            byte[] data = NetworkMessageFactory.Serialize(message);
            lock (mNetwork.Lock)
            {
                if (mHolding)
                {
                    mHeld.Add((data, message.InputFrame));
                }
                else
                {
                    mNetwork.Send(this, data, message.InputFrame);
                }
            }
        }

        // A peer that has left plays on alone.
        public bool AreAllPlayersSynchronized(uint frame)
        {
            lock (mNetwork.Lock)
            {
                if (mHasLeft)
                {
                    return true;
                }
                foreach (KeyValuePair<NetworkPlayerID, uint?> peer in mPeers)
                {
                    bool waitedFor = !peer.Value.HasValue || frame <= peer.Value.Value;
                    if (waitedFor && Game.LatestInputFrameFrom(peer.Key) < frame)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        // Messages sent from now on are held back, as if the connection stalled.
        public void StopSending()
        {
            lock (mNetwork.Lock)
            {
                mHolding = true;
            }
        }

        // The held messages go out in the order they were sent, and sending goes on.
        public void ResumeSending()
        {
            lock (mNetwork.Lock)
            {
                mHolding = false;
                foreach ((byte[] data, uint inputFrame) in mHeld)
                {
                    mNetwork.Send(this, data, inputFrame);
                }
                mHeld.Clear();
            }
        }

        // The peer quits the game: what it held back is never sent, and the others are told.
        public void Leave()
        {
            lock (mNetwork.Lock)
            {
                mHasLeft = true;
                mHeld.Clear();
                mHolding = false;
            }
            mNetwork.Leave(this);
        }

        internal void Meet(NetworkPlayerID player) => mPeers[player] = null;

        internal void Left(NetworkPlayerID player, uint latestInputFrame) => mPeers[player] = latestInputFrame;

        internal void RaisePlayerLeft(NetworkPlayerID player) => PlayerLeft?.Invoke(player);

        public override string ToString()
        {
            lock (mNetwork.Lock)
            {
                var peers = new List<string>();
                foreach (KeyValuePair<NetworkPlayerID, uint?> peer in mPeers)
                {
                    peers.Add(peer.Value.HasValue ? $"{peer.Key} (left after frame {peer.Value.Value})" : $"{peer.Key} (handled to frame {Game.LatestInputFrameFrom(peer.Key)})");
                }
                return $"Peer session of {LocalPlayerID}{(mHasLeft ? ", left" : "")}: peers {string.Join(", ", peers)}; {mHeld.Count} message(s) held back";
            }
        }
    }
}
