namespace Carbon.Simulation
{
    /// <summary>
    /// Contains the definitions for the available model submesh pose states.
    /// </summary>
    public static class ModelViewTypes
    {
        public enum SubmeshTypes
        {
            /// <summary>
            /// Values are not contiguous, since there is no member with value 1.
            /// </summary>
            Default = 0,
            AbilityActive = 2,
            Upgraded = 3
        }
    }
}
