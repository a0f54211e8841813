// Stands in for the absent engine: a session on one machine with a single player. Nothing waits for
// peers; every message sent to them is kept, as bytes, in a loopback queue that a test can read.
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Network;

namespace Carbon.Core.MP
{
    public sealed class LocalSession : ISession, IChiefNetworkMessageDispatcher
    {
        public Queue<byte[]> Loopback { get; } = new Queue<byte[]>();

        public SessionGame Game { get; } = new SessionGame();
        public IAttributeDatabase GameSettings { get; set; }
        public bool IsDecoupled => false;
        public bool IsMultiplayerSession => false;
        public SessionState State => SessionState.Running;
        public SessionType SessionType => SessionType.Local;
        public IChiefNetworkMessageDispatcher IChiefNetworkMessageDispatcher => this;
        public TransportExceptionHandler TransportExceptionEvent { get; set; }

        public void SendGameMessage(SessionGameMessageBase message) => Loopback.Enqueue(NetworkMessageFactory.Serialize(message));

        public bool AreAllPlayersSynchronized(uint frame) => true;

        // No other player is there to leave.
        public event PlayerLeftHandler PlayerLeft
        {
            add { }
            remove { }
        }

        public override string ToString() => $"Local session, {Loopback.Count} message(s) in loopback";
    }
}
