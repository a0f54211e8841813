namespace Carbon.Simulation
{
    /// <summary> Used to track the current Entity State </summary>
    public enum EntityMode
    {
        /// <summary>
        /// Setup and teardown each take time; a component must check SettingUp before relying on
        /// attributes.
        /// </summary>
        Idle,
        SettingUp, // Set true at the start of setup and then false once post-teardown has completed -- Attributes and Components aren't ready, but interaction with these ARE possible.
        SetUp,
        TearingDown,
        NotAssigned
    }
}
