namespace Carbon.Simulation.Data
{
    /// <summary>
    /// How a bound FX is turned with respect to the bone(s) it is bound to; the host reads it, the
    /// simulation only compares and hashes it.
    /// </summary>
    public enum OrientationType
    {
    }
}
