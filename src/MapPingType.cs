/*
 * Kinds of map ping, with None for no ping.
 */
namespace Carbon.Simulation
{
    public enum MapPingType
    {
        None,
        GeneralPing,
        AlertPing,
        FallBackPing,
        OnMyWayPing,
        AssistMePing,
        UnderAttack
    }
}
