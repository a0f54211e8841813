namespace Carbon.Simulation
{
    public enum GroupModification
    {
        /// <summary>
        /// Whether an entity joins or leaves a group.
        /// </summary>
        Add,
        Remove
    }
}
