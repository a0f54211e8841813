namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Where an ability is held: by every entity of its kind, or equipped by one entity.
    /// </summary>
    public enum AbilityLevel
    {
        Entity      = 0,
        Equippable  = 1,
    }
}
