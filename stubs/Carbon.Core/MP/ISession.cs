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
        bool AreAllPlayersSynchronized(uint frame);
    }
}
