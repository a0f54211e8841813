namespace Carbon.Simulation
{
    /// <summary>
    /// What the AI's infrastructure manager knows of abilities: the identity of an ability it
    /// validates a task's casters by (the abilities it treats apart: spawning a unit, turning a
    /// chamber into a building, a chamber's tier-one upgrades; and no ability at all).
    /// </summary>
    public static class AbilityHelper
    {
        public enum AbilityID
        {
            NoAbility = 0,
            SpawnUnit,
            ReconfigureChamberToBuilding,
            ChamberUpgradeBlueprintTier1Ability1,
            ChamberUpgradeBlueprintTier1Ability2,
            ChamberUpgradeBlueprintTier1Ability3,
        }
    }
}
