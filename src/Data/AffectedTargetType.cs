namespace Carbon.Simulation.Data
{
    /// <summary>
    /// The kinds of entity an ability affects; Dead names dead bodies.
    /// </summary>
    [System.Flags]
    public enum AffectedTargetType
    {
        None = 0,
        Alive = 1 << 0,
        Dead = 1 << 1,
    }

    public static class AffectedTargetTypeExtensions
    {
        public static bool HasFlagFast(this AffectedTargetType value, AffectedTargetType flag)
        {
            return (value & flag) == flag;
        }
    }
}
