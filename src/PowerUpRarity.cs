/*
 * Power-up rarity tiers, starting at Common, which is zero.
 */
namespace Carbon.Simulation
{
    public enum PowerUpRarity
    {
        Common = 0,
        Rare,
        Epic,
        Legendary
    }
}
