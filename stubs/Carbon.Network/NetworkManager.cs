// Stands in for the absent engine: the host's network manager; on one machine the local player is the only one.
// Where one process plays the hosts of several peers (the multi-peer stand-in session), each host names its own
// player here before its game begins (the game's start reads it to find the local slot).
namespace Carbon.Network
{
    public sealed class NetworkManager
    {
        public static NetworkManager Instance { get; } = new NetworkManager();

        public NetworkPlayer LocalPlayer { get; set; } = new NetworkPlayer(new NetworkPlayerID(1));
    }

    public sealed class NetworkPlayer
    {
        public NetworkPlayer(NetworkPlayerID id)
        {
            NetworkPlayerID = id;
        }

        public NetworkPlayerID NetworkPlayerID { get; }
    }

    public enum PlayerChatType : short
    {
    }
}
