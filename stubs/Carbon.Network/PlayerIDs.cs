// Stands in for the absent engine: the bound of the network player ids (one loadout per id).
namespace Carbon.Network
{
    public static class enum_PlayerID
    {
        public const int kMax = 8;
    }
}
