// Stands in for the absent engine: the multiplayer session the simulation controller runs in.
using System;
using Carbon.Attributes;
using Carbon.Network;

namespace Carbon.Core.MP
{
    public enum SessionState
    {
        Running,
        BrokenOff
    }

    public enum SessionType
    {
        Local,
        Replication
    }

    public delegate void TransportExceptionHandler(Exception exception);

    // A peer has left the session; raised on the thread that saw it leave.
    public delegate void PlayerLeftHandler(NetworkPlayerID player);

    public interface IChiefNetworkMessageDispatcher
    {
        TransportExceptionHandler TransportExceptionEvent { get; set; }
    }

    public interface ISession
    {
        SessionGame Game { get; }
        IAttributeDatabase GameSettings { get; }
        bool IsDecoupled { get; }
        bool IsMultiplayerSession { get; }
        SessionState State { get; }
        SessionType SessionType { get; }
        IChiefNetworkMessageDispatcher IChiefNetworkMessageDispatcher { get; }
        void SendGameMessage(SessionGameMessageBase message);
        // True once the input of the frame from every other player in the session has been received.
        bool AreAllPlayersSynchronized(uint frame);
        event PlayerLeftHandler PlayerLeft;
    }
}
