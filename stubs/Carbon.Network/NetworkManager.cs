// Stands in for the absent engine: the host's network manager; on one machine the local player is the only one.
namespace Carbon.Network
{
    public sealed class NetworkManager
    {
        public static NetworkManager Instance { get; } = new NetworkManager();

        public NetworkPlayer LocalPlayer { get; } = new NetworkPlayer(new NetworkPlayerID(1));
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
