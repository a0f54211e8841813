namespace Carbon.Simulation
{
    /// <summary>
    /// How strictly what a reporter records takes part in the frame's consistency checks.
    /// </summary>
    public enum ConsistencyLevel
    {
        /// <summary>Left out of the checks.</summary>
        None,
        /// <summary>Checked when the checks are detailed.</summary>
        Optional,
        /// <summary>Always checked: peers that differ in it are out of step.</summary>
        Required
    }
}
